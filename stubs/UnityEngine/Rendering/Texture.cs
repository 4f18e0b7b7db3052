// Stand-in for Unity's textures and sprites (Unity is not on this machine): they hold their values;
// nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }
}
