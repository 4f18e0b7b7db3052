/*
 * Start runs the original texture through a material into a temporary 4096x4096 render target. It
 * then reads the pixels back into a new texture and writes them as PNG to karakoz.png in the
 * working directory. D separately writes tex as text to kar.txt, one symbol and a space per pixel,
 * chosen from the red channel.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

public class Qarqul : MonoBehaviour
{
    public Material mat;
    public Texture2D pattern;
    public Texture2D original;
    public Texture2D tex; 

    char[] symbs = { '.', ':', '<', 'z', 'x', '#', '$', '@' };

    char GetSymbol(float val)
    {
        val = Mathf.Pow(val, 1.3f);
        val = 1 - val;
        var part = 1.0f / symbs.Length;
        // Brightness is curved by a power of 1.3 and inverted, so darker pixels get later, denser
        // symbols; the 0.001 offset keeps a black pixel (val 1) at index 7 instead of out of range
        // at 8.
        return symbs[(int)((val - 0.001f) / part)];
    }

    void D()
    {
        var file = new FileStream("kar.txt", FileMode.OpenOrCreate);
        var writer = new StreamWriter(file);
        for (int i = 0; i < tex.height; i++)
        {
            var str = new char[tex.width * 2];
            for(int j = 0; j < tex.width; j++)
            {
                // Rows are read from the top of the texture down, so the text is not upside down.
                str[j * 2] = GetSymbol(tex.GetPixel(j, tex.height - i - 1).r);
                str[j * 2 + 1] = ' ';
            }
            writer.WriteLine(str);
        }
       writer.Flush();
       writer.Close();
    }

    void Start()
    {
        var rendText = RenderTexture.GetTemporary(new RenderTextureDescriptor(4096, 4096, RenderTextureFormat.ARGB32));
        var sv = RenderTexture.active;
        RenderTexture.active = rendText;
        Graphics.Blit(original, rendText, mat);
        Texture2D cp = new Texture2D(4096, 4096, TextureFormat.ARGB32, false);
        cp.ReadPixels(new Rect(0, 0, rendText.width, rendText.height), 0, 0);
        cp.Apply();
        RenderTexture.active = sv;
        RenderTexture.ReleaseTemporary(rendText);
        var bytes = ImageConversion.EncodeToPNG(cp);
        var file = new FileStream("karakoz.png", FileMode.OpenOrCreate);
        file.Write(bytes, 0, bytes.Length);
        file.Flush();
        file.Close();
    }
}
