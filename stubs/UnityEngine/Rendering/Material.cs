// Stand-in for Unity's materials and shaders (Unity is not on this machine): named properties are
// held; nothing is drawn.
namespace UnityEngine
{
    public class Shader : Object { }
    public class Material : Object { }
}
