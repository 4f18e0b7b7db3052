// Stand-in for Unity's Graphics, GL, Gizmos, lights, render settings and compute shaders (Unity is not
// on this machine): draw calls draw nothing, texture copies copy the held pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }

        // No shader runs: the source pixels are copied (scaled) into the destination.
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (source != null && dest != null) dest.CopyFrom(source);
        }

        public static void CopyTexture(Texture src, Texture dst) => dst.CopyFrom(src);
    }

    public static class GL
    {
        static readonly Stack<(Matrix4x4, Matrix4x4)> saved = new Stack<(Matrix4x4, Matrix4x4)>();
        static Matrix4x4 projection = Matrix4x4.identity;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void LoadProjectionMatrix(Matrix4x4 mat) => projection = mat;
        public static void PushMatrix() => saved.Push((modelview, projection));
        public static void PopMatrix() => (modelview, projection) = saved.Pop();
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Color fogColor { get; set; } = Color.gray;
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }

    /// <summary>
    /// Only intensity is kept here, while Unity's Light also has color, range, type and shadow
    /// settings.
    /// </summary>
    public class Light : Behaviour
    {
        [field: SerializeField] public float intensity { get; set; } = 1f;
    }

    /// <summary>
    /// It has no members here, while Unity's ComputeShader has FindKernel, Dispatch and parameter
    /// setters.
    /// </summary>
    public sealed class ComputeShader : Object { }
}
