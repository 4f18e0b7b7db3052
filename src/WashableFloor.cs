using UnityEngine;

/// <summary>
/// A club floor that gets dirty under customers' feet. Its dirt is a resolution × resolution grid
/// over the local x/z rectangle of the given size, centred on the transform; each cell holds its
/// cleanness, 255 being spotless.
/// </summary>
public class WashableFloor : MonoBehaviour
{
    public Vector2 size = new Vector2(10f, 10f);
    public int resolution = 64;
    private byte[] tex;
    private int sum;

    /// <summary>
    /// Mean cleanness of the floor, 1 when spotless.
    /// </summary>
    public float clearness => tex == null ? 1f : sum / (255f * tex.Length);

    /// <summary>
    /// Multiplies the cleanness of the cells within radius of point by keep (0 to 1).
    /// </summary>
    public void Stain(Vector3 point, float radius, float keep)
    {
        if (tex == null) Load(null);
        var local = transform.InverseTransformPoint(point);
        float cell = size.x / resolution, cellz = size.y / resolution;
        for (int x = 0; x < resolution; x++)
        {
            for (int z = 0; z < resolution; z++)
            {
                var centre = new Vector2((x + 0.5f) * cell - size.x / 2, (z + 0.5f) * cellz - size.y / 2);
                if ((centre - new Vector2(local.x, local.z)).magnitude > radius) continue;
                int i = x * resolution + z;
                int v = (int)(tex[i] * keep);
                sum += v - tex[i];
                tex[i] = (byte)v;
            }
        }
    }

    /// <summary>
    /// A missing or wrongly sized grid (an older save) gives a clean floor.
    /// </summary>
    private void Load(byte[] data)
    {
        tex = new byte[resolution * resolution];
        sum = 0;
        for (int i = 0; i < tex.Length; i++)
        {
            tex[i] = data != null && data.Length == tex.Length ? data[i] : (byte)255;
            sum += tex[i];
        }
    }

    public struct ClubSaveData
    {
        WashableFloor floor;
        public ClubSaveData(WashableFloor floor)
        {
            this.floor = floor;
        }
        public byte[] SaveTex()
        {
            if (floor.tex == null) floor.Load(null);
            return (byte[])floor.tex.Clone();
        }
        public void LoadTex(byte[] data)
        {
            floor.Load(data);
        }
    }
}
