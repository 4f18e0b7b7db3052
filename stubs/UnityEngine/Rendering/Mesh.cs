// Stand-in for UnityEngine.Mesh (Unity is not on this machine): a mesh keeps its arrays and bounds.
namespace UnityEngine
{
    public sealed class Mesh : Object { }
}
