// Stand-in for UnityEngine.Rendering's command buffers, camera events and volumes (Unity is not on
// this machine): nothing is drawn, so a command buffer keeps only its name.
namespace UnityEngine.Rendering
{
    public enum CameraEvent { AfterDepthTexture = 1 }

    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(int nameID) => default;
        public static implicit operator RenderTargetIdentifier(Texture tex) => default;
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { }
        public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) { }
        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) { }
        public void ReleaseTemporaryRT(int nameID) { }
    }

    public class Volume : Behaviour { }
}

// Namespaces the game's files only import.
namespace UnityEngine.Rendering.Universal { internal class Placeholder { } }
namespace UnityEngine.Rendering.VirtualTexturing { internal class Placeholder { } }
namespace UnityEngine.Profiling { internal class Placeholder { } }
