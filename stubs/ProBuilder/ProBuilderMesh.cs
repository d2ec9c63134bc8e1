// Stand-in for UnityEngine.ProBuilder (ProBuilder package): ProBuilderMesh, a component that is only fetched and destroyed.
namespace UnityEngine.ProBuilder
{
    public sealed class ProBuilderMesh : MonoBehaviour
    {
    }
}
