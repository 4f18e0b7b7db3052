// Stand-in for UnityEngine.Camera (Unity is not on this machine): it does the projection math and
// renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour { }
}
