using UnityEngine;



public class MetallicCreator : MonoBehaviour {

    public Texture2D metallic;
    public Texture2D roughness;

    public string filename;

    public Shader shader;
#if UNITY_EDITOR
    [ContextMenu("BUILD")]
#endif
    public void Build()
    {
#if UNITY_EDITOR
        var shaderMaterial = new Material(shader);
        var result = CreateCombinedTextures(new Texture2D[]
        {
            metallic,
            roughness
        });
        shaderMaterial.SetTexture("_Metallic", result);
#endif
    }
    
#if UNITY_EDITOR
    public static Texture2D CreateCombinedTextures(Texture2D[] merge)
    {
        var metallic = merge[0];
        var roughness = merge[1];
        var tex = new Texture2D(metallic.width, metallic.height, TextureFormat.ARGB32, false);
        Color[] colors = tex.GetPixels();
        for(int i = 0; i < colors.Length; i++) {
            colors[i] = new Color(
                metallic.GetPixel(i % metallic.width, i / metallic.width).r,
                1,
                1,
                roughness.GetPixel(i % roughness.width, i / roughness.width).r
            );
        }
        tex.SetPixels(colors);
        tex.Apply();
        return tex;
    }
#endif
}
