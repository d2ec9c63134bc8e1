// Stand-in for UnityEngine (Unity engine core): LayerMask with the project's fixed layer-name table.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    [Serializable, JsonConverter(typeof(LayerMaskJsonConverter))]
    public struct LayerMask
    {
        // The one table of layer names: Unity's built-in layers 0-5, then the game's own layers.
        static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "BlockPlayerPath", "Chunk", "Player", "Creature", "Enemy", "Wall", "Objects", "Interactor",
            "EditorObject", "EditorTexture", "Decals", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// Names come from the fixed table above, while Unity reads them from the project's layer
        /// settings, so a layer renamed in the Unity editor keeps its old name here.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? layerNames[layer] : "";

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }

    // Reads a mask written either as a plain integer or as {"value": n} / {"m_Mask": n}; writes a plain integer.
    public class LayerMaskJsonConverter : JsonConverter<LayerMask>
    {
        public override void WriteJson(JsonWriter writer, LayerMask value, JsonSerializer serializer) => writer.WriteValue(value.value);

        public override LayerMask ReadJson(JsonReader reader, Type objectType, LayerMask existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return existingValue;
            if (reader.TokenType == JsonToken.Integer) return Convert.ToInt32(reader.Value);
            var obj = JObject.Load(reader);
            var token = obj["value"] ?? obj["m_Mask"] ?? obj["mask"];
            return token != null ? token.Value<int>() : 0;
        }
    }
}
