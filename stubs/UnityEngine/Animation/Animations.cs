// Stand-in for UnityEngine.Animations (AnimationModule): placeholder so `using UnityEngine.Animations;` compiles.
namespace UnityEngine.Animations
{
    [System.Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
