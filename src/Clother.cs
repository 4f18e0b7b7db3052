/*
 * Builds one skinned character from body parts, a cloth set chosen by clothingType and a head
 * chosen by headtype, then collapses them into a single SkinnedMeshRenderer. Start runs fixed
 * steps: the shared outfit table and bones, a bit code for the chosen parts, pruning of unchosen
 * children, the mesh merge, then removal of the part containers. The merged mesh and materials are
 * cached statically under the bit code, so later characters with the same outfit and head reuse it
 * instead of combining again.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class Clother : MonoBehaviour
{
    public SkinnedMeshRenderer bonescopy;
    public Transform rootBone;
    /// <summary>
    /// Outfit masks indexed by child position under "cloth", built once by the first instance and
    /// shared by all.
    /// </summary>
    private static Dictionary<ClothType, bool[]> clothtypes;
    private GameObject[] clotharr;
    /// <summary>
    /// One-hot mask sized to HeadType's value count; InitArray indexes it by child of "heads", so
    /// that container needs no more children than there are values.
    /// </summary>
    private bool[] headvals
    {
        get
        {
            bool[] vals = new bool[Enum.GetValues(typeof(HeadType)).Length];
            vals[Utils.tint(headtype)] = true;
            return vals;
        }
    }
    private GameObject[] headarr;
    private GameObject[] bodyarr;
    /// <summary>
    /// Merged mesh and submesh materials per outfit code; nothing here removes entries.
    /// </summary>
    public static Dictionary<int, Tuple<Mesh, Material[]>> bakedMesh = new Dictionary<int, Tuple<Mesh, Material[]>>();
    public ClothType clothingType;
    public HeadType headtype;
    private int code;
    private Transform[] bones;
    /// <summary>
    /// Destroys children whose mask entry is false and keeps the rest, active, in d. Unity defers
    /// Destroy to frame end, so childCount and GetChild indices stay stable during the loop.
    /// </summary>
    private void InitArray(bool[] p, ref GameObject[] d, string rootName)
    {
        Transform hroot = transform.Find(rootName);
        int l = hroot.childCount;
        List<GameObject> dd = new List<GameObject>();
        for (int i = 0; i < l; i++)
        {
            var child = hroot.GetChild(i).gameObject;
            if (!p[i])
            {
                Destroy(child);
            }
            else
            {
                child.SetActive(p[i]);
                dd.Add(child);
            }
        }
        d = dd.ToArray();
    }
    private void InitCloth()
    {
        // Bones are cached before the early return because every instance needs its own.
        bones = bonescopy.bones;
        if (clothtypes != null)
            return;
        // Child order under "cloth" defines the mask indices; a missing name throws
        // KeyNotFoundException, and duplicate child names make Dictionary.Add throw.
        int l = transform.Find("cloth").childCount;
        Dictionary<string, int> nametoid = new Dictionary<string, int>();
        Utils.Edit(transform.Find("cloth"), (x, y) => nametoid.Add(x.name, y));
        clothtypes = new Dictionary<ClothType, bool[]>();
        bool[] b;
        b = new bool[l];
        b[nametoid["shopjacket"]] = true;
        b[nametoid["workpants"]] = true;
        b[nametoid["sneakers"]] = true;
        clothtypes.Add(ClothType.shop1, b);

        b = new bool[l];
        b[nametoid["shopjacket"]] = true;
        b[nametoid["jeans"]] = true;
        b[nametoid["sneakers"]] = true;
        clothtypes.Add(ClothType.shop2, b);

        b = new bool[l];
        b[nametoid["jacket"]] = true;
        b[nametoid["workpants"]] = true;
        b[nametoid["sneakers"]] = true;
        clothtypes.Add(ClothType.worker1, b);

        b = new bool[l];
        b[nametoid["jacket"]] = true;
        b[nametoid["jeans"]] = true;
        b[nametoid["sneakers"]] = true;
        clothtypes.Add(ClothType.worker2, b);

        b = new bool[l];
        b[nametoid["shorts"]] = true;
        b[nametoid["flipflops"]] = true;
        clothtypes.Add(ClothType.fisher1, b);

        b = new bool[l];
        b[nametoid["shorts"]] = true;
        b[nametoid["flipflops"]] = true;
        b[nametoid["jacket"]] = true;
        clothtypes.Add(ClothType.fisher2, b);

        b = new bool[l];
        b[nametoid["shorts"]] = true;
        b[nametoid["flipflops"]] = true;
        b[nametoid["tshirt"]] = true;
        clothtypes.Add(ClothType.streeter1, b);

        b = new bool[l];
        b[nametoid["jeans"]] = true;
        b[nametoid["sneakers"]] = true;
        b[nametoid["tshirtgreen"]] = true;
        clothtypes.Add(ClothType.streeter2, b);

        b = new bool[l];
        b[nametoid["jeans"]] = true;
        b[nametoid["sneakers"]] = true;
        b[nametoid["tshirt"]] = true;
        clothtypes.Add(ClothType.streeter3, b);

        b = new bool[l];
        b[nametoid["jeans"]] = true;
        b[nametoid["sneakers"]] = true;
        b[nametoid["shirt"]] = true;
        clothtypes.Add(ClothType.streeter4, b);

        b = new bool[l];
        b[nametoid["shorts"]] = true;
        b[nametoid["flipflops"]] = true;
        b[nametoid["shirt"]] = true;
        clothtypes.Add(ClothType.streeter5, b);

        b = new bool[l];
        b[nametoid["workpants"]] = true;
        b[nametoid["sneakers"]] = true;
        b[nametoid["shirt"]] = true;
        clothtypes.Add(ClothType.streeter6, b);

        b = new bool[l];
        b[nametoid["shorts"]] = true;
        b[nametoid["sneakers"]] = true;
        b[nametoid["tshirtgreen"]] = true;
        clothtypes.Add(ClothType.streeter7, b);
    }
    private void PrepareToClothing()
    {
        Utils.EnableChilds(transform.Find("bodyparts"));
        Utils.DisableChilds(transform.Find("cloth"));
    }
    private void GetBodyParts()
    {
        Transform t = transform.Find("bodyparts");
        List<GameObject> bd = new List<GameObject>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c;
            // Body parts inactive at this point are destroyed; the rest join the merge.
            if (!(c = t.GetChild(i)).gameObject.activeSelf)
            {
                Destroy(c.gameObject);
                continue;
            }
            bd.Add(c.gameObject);
        }
        bodyarr = bd.ToArray();
    }
    private void GenerateCode()
    {
        // Cloth bits first, head bits after: with 8 cloth children and head index 2, bit 10 marks
        // the head. C# takes int shift counts modulo 32, so codes stay distinct only up to 32 mask
        // entries.
        bool[] vals = clothtypes[clothingType].Concat(headvals).ToArray();
        code = 0;
        for (int i = 0; i < vals.Length; i++)
        {
            if (vals[i])
                code |= 1 << i;
        }
    }
    private void MergeMeshes()
    {
        SkinnedMeshRenderer s;
        SkinnedMeshRenderer[] allr = (bodyarr.Concat(clotharr).Concat(headarr)).Select(x => x.GetComponent<SkinnedMeshRenderer>()).ToArray();
        GameObject sp = new GameObject();
        // The merged renderer sits beside rootBone at zero local position and rotation.
        sp.transform.parent = rootBone.parent;
        sp.transform.localPosition = new Vector3();
        sp.transform.localEulerAngles = new Vector3();
        s = sp.AddComponent<SkinnedMeshRenderer>();


        if (!bakedMesh.ContainsKey(code))
        {
            // Renderers are grouped by shared material; each group becomes one submesh.
            Dictionary<Material, List<SkinnedMeshRenderer>> matOb = new Dictionary<Material, List<SkinnedMeshRenderer>>();
            Utils.Modify(allr, x =>
            {
                if (!matOb.ContainsKey(x.sharedMaterial))
                    matOb.Add(x.sharedMaterial, new List<SkinnedMeshRenderer>());
                matOb[x.sharedMaterial].Add(x);
            });
            Mesh nm = new Mesh();
            List<CombineInstance> combi = new List<CombineInstance>();
            List<BoneWeight> boneWeights = new List<BoneWeight>();
            // Bind poses come from the first renderer's mesh, so all parts must share them.
            Matrix4x4[] bindposes = matOb.ElementAt(0).Value[0].sharedMesh.bindposes;
            Mesh[] bake = new Mesh[matOb.Keys.Count()];
            int id1 = 0;
            foreach (var st in matOb.Keys)
            {
                Mesh nnm = new Mesh();
                bake[id1] = nnm;
                CombineInstance[] inst = new CombineInstance[matOb[st].Count];
                Utils.Modify(matOb[st], (x, y) =>
                {
                    inst[y] = new CombineInstance
                    {
                        mesh = x.sharedMesh,
                        transform = x.transform.localToWorldMatrix,
                    };
                    // Weights are appended in the order meshes are combined, keeping them aligned
                    // with merged vertices.
                    boneWeights.AddRange(x.sharedMesh.boneWeights);
                });
                // Each group merges into one submesh in world space via each part's
                // localToWorldMatrix.
                nnm.CombineMeshes(inst, true, true);
                // Brings the group from world space into bonescopy's local space.
                combi.Add(new CombineInstance { mesh = nnm, transform = bonescopy.transform.worldToLocalMatrix });
                id1++;
            }
            // Destroy is deferred to frame end, so these temporary meshes are still readable by
            // the CombineMeshes call below.
            Utils.Modify(bake, x => Destroy(x));
            // One submesh per material, in the same key order as the material array stored with
            // it.
            nm.CombineMeshes(combi.ToArray(), false, true);
            nm.bindposes = bindposes;
            nm.boneWeights = boneWeights.ToArray();
            nm.RecalculateBounds();
            nm.name = code + "";
            bakedMesh.Add(code, new Tuple<Mesh, Material[]>(nm, matOb.Keys.ToArray()));
        }
        s.rootBone = rootBone;
        s.bones = bones;
        s.sharedMesh = bakedMesh[code].Item1;
        s.sharedMaterials = bakedMesh[code].Item2;
        s.gameObject.name = "mesh";
        // Only the merged renderer survives; the part objects are destroyed.
        Utils.Modify(allr, x => Destroy(x.gameObject));
    }
    void Start()
    {
        // InitCloth must come first because GenerateCode and InitArray read clothtypes.
        InitCloth();
        PrepareToClothing();
        GenerateCode();
        InitArray(clothtypes[clothingType], ref clotharr, "cloth");
        InitArray(headvals, ref headarr, "heads");
        GetBodyParts();
        MergeMeshes();
        Destroy(transform.Find("heads").gameObject);
        Destroy(transform.Find("cloth").gameObject);
        Destroy(transform.Find("bodyparts").gameObject);
        // The Animator rebuilds its bindings after the hierarchy changed.
        GetComponent<Animator>().Rebind();
    }
}
