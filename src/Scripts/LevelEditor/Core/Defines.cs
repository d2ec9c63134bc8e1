namespace LevelEditorDefines
{
    public static class Defines {

        public const int MAP_SIZE = 128; // tiles per side of the level grid
        public const int MAP_CENTER = 64; // tile 0 sits at grid index MAP_CENTER - 1

        public const int LAYERS = 7; // height layers, layer index = tile y + 3
        public const int MaxLayers = LAYERS;

    }
}
