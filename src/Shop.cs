/*
 * Runs a shop counter where picked items appear as ToBoxItem preview copies laid out on "stole" by
 * BinPacking. Removing a preview or adding one rebuilds the layout with a fresh packer. Buy checks
 * that the box is not empty and that the spawn area is free, then charges the summed price through
 * Money. On success a coroutine creates the real items, placing them at spawnPlace or inside
 * spawned baskets and packing them over several frames.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class Shop : MonoBehaviour {
    public Vector2 packSize=new Vector2(0.7f,2.2f);
    public bool useBaskets = false;
    public bool checkPlace = false;
    [Header("Use if basket spawner dont use")]
    public Transform spawnPlace = null;
    public Transform stole;
    SingleCoroutine singCorut;
    /// <summary>
    /// One entry per item in the box, and each entry owns its preview GameObject.
    /// </summary>
    List<ToBoxItem> boxItems = new List<ToBoxItem>();
    /// <summary>
    /// Replaced on every layout; ToBox asks it whether a new preview still fits.
    /// </summary>
    BinPacking currentPacker;
    public Transform basketSpawner;
    public GameObject basket;
    public Vector3 basketRot;
    public Vector3 offset;

    public MeshRenderer spawnChecker;

    private void Awake()
    {
        singCorut = new SingleCoroutine(this);
    }
    private void Start()
    {
        UpdatePlate();
    }
    /// <summary>
    /// Lays out every preview from scratch; the leftover lists are not used.
    /// </summary>
    void SpawnItems()
    {
        if (boxItems.Count > 0)
        {
            currentPacker.Start(stole.transform.position, 0.4f, packSize, boxItems.Select(x => x.rend).ToArray());
            currentPacker.PackItems(out List<MeshRenderer> r, out List<BinPacking.PutArea> j);
        }
    }
    void UpdatePlate()
    {
        currentPacker = new BinPacking();

        SpawnItems();
    }

    /// <summary>
    /// Destroys the preview and re-lays out the rest.
    /// </summary>
    public void RemoveBoxItem(ToBoxItem itm)
    {
        boxItems.Remove(itm);
        Destroy(itm.gameObject);
        UpdatePlate();
    }

    public bool ToBox(Item itm, Shopitem source)
    {
        // Builds a bare preview from the item's first mesh and material, scale and rotation,
        // tagged as interactable and given a BoxCollider.
        var mf = itm.GetComponentInChildren<MeshFilter>(true).sharedMesh;
        var mt= itm.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        var g = new GameObject("shopitmm");
        g.AddComponent<MeshFilter>().sharedMesh = mf;
        MeshRenderer rr=g.AddComponent<MeshRenderer>();
        rr.transform.localScale = itm.transform.localScale;
        rr.transform.rotation = itm.transform.rotation;
        rr.gameObject.tag = Tags.interact;
        rr.gameObject.AddComponent<BoxCollider>();
        rr.sharedMaterial = mt;

        // An empty plate has no started packer, so one is started with just this preview before
        // Add.
        if (!currentPacker.started)
            currentPacker.Start(stole.transform.position, 0.4f, packSize, new MeshRenderer[] { rr });
        // If the preview does not fit, error 5100 is shown, the preview is destroyed and false is
        // returned, so Shopitem stays visible.
        if (!currentPacker.Add(rr))
        {
            Sing<ErrorHandler>.get.ShowError(5100, ErrorType.Neutral);
            Destroy(rr.gameObject);
            return false;
        }

        var ccc = rr.gameObject.AddComponent<ToBoxItem>();
        ccc.Init(itm, source, rr, this);
        boxItems.Add(ccc);

        UpdatePlate();
        return true;
    }

    /// <summary>
    /// Looks up the Item for the id through GlobalLoader.
    /// </summary>
    public bool ToBox(int id, Shopitem source)
    {
        GlobalLoader gl = Sing<GlobalLoader>.get;
        return ToBox(gl.GetItem(id), source);
    }
    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Uses the same zero-rotation bounds reading as Basket. A mask of int.MaxValue covers layers 0
    /// to 30, and triggers are ignored.
    /// </summary>
    bool CheckSpawn()
    {
        if (!checkPlace) return true;

        Quaternion rr = spawnChecker.transform.rotation;
        spawnChecker.transform.eulerAngles = new Vector3();
        Bounds bounds = spawnChecker.bounds;
        spawnChecker.transform.rotation = rr;
        if (Physics.CheckBox(bounds.center, bounds.extents, spawnChecker.transform.rotation, int.MaxValue, QueryTriggerInteraction.Ignore))
        {
            return false;
        }
        return true;
    }

    int GetAllPrice()
    {
        int sum = 0;
        for (int i = 0; i < boxItems.Count; i++)
        {
            sum += boxItems[i].price;
        }
        return sum;
    }

    /// <summary>
    /// The empty-box check (8802) comes before the spawn-area check (8801). Price is asked for
    /// inside Money.Buy, so previews holding 30 and 45 cost 75.
    /// </summary>
    public void Buy()
    {
        if(boxItems.Count==0)
        {
            Sing<ErrorHandler>.get.ShowError(8802, ErrorType.Neutral);
            return;
        }
        if(!CheckSpawn())
        {
            Sing<ErrorHandler>.get.ShowError(8801, ErrorType.Neutral);
            return;
        }
        Money mn = Sing<Money>.get;
        mn.Buy(() =>
        {
            return GetAllPrice();
        }, x =>
        {
            // Items are spawned only when the purchase succeeded.
            if (x)
            {
                if (useBaskets)
                    StartCoroutine(cht());
                else
                    StartCoroutine(chs());
            }
        }); ;

    }

    IEnumerator chs()
    {
        GlobalLoader l = Sing<GlobalLoader>.get;
        List<MeshRenderer> needspawn = new List<MeshRenderer>();
        List<Item> items = new List<Item>();

        BinPacking packer = new BinPacking();

        for(int i = 0; i < boxItems.Count; i++)
        {
            var spitm = boxItems[i];
            // Instantiates the real item from the prefab Item stored on the preview and freezes it
            // until packing ends.
            var spawn = Instantiate(spitm.id.gameObject).GetComponent<Item>();
            items.Add(spawn);
            spawn.Freeze();
            needspawn.Add(spawn.GetComponentInChildren<MeshRenderer>(true));
            boxItems.Remove(spitm);
            Destroy(spitm.gameObject);
            // Removal shifts the list, so i-- keeps the index at 0 until every preview is
            // consumed.
            i--;
        }
        // The plate is empty now, so the next ToBox starts a fresh packer.
        currentPacker = new BinPacking();
        packer.Start(spawnPlace.position, 0.45f, packSize, needspawn.ToArray());
        packer.PackItems(out List<MeshRenderer> left, out List<BinPacking.PutArea> pareas);

        // Repacks the items that did not fit, once per frame, until none are left.
        for(int i = 0; left.Count > 0; i++)
        {
            yield return null;

            packer.Start(spawnPlace.position, 0.45f, packSize, left.ToArray());
            packer.PackItems(out left, out pareas);
        }
        items.Modify(x =>
        {
            x.Unfreeze();
        });
    }

    IEnumerator cht()
    {
        GlobalLoader l = Sing<GlobalLoader>.get;
        List<MeshRenderer> needspawn = new List<MeshRenderer>();
        List<Item> items = new List<Item>();

        BinPacking packer = new BinPacking();

        // The first basket is placed at the spawner and the items are parented to it.
        var basket = Instantiate(this.basket, basketSpawner.transform.position, Quaternion.identity).GetComponentInChildren<Basket>();

        for (int i = 0; i < boxItems.Count; i++)
        {
            var spitm = boxItems[i];
            var spawn = Instantiate(spitm.id.gameObject).GetComponent<Item>();
            items.Add(spawn);
            spawn.Freeze();
            needspawn.Add(spawn.GetComponentInChildren<MeshRenderer>(true));
            spawn.transform.parent = basket.transform;

            boxItems.Remove(spitm);
            Destroy(spitm.gameObject);
            i--;
        }
        currentPacker = new BinPacking();
        packer.Start(basket.itemSpawner.transform.position, 0.45f, basket.area, needspawn.ToArray());
        packer.PackItems(out List<MeshRenderer> left, out List<BinPacking.PutArea> pareas);
        // The rotation is applied after packing, so the items are laid out in the unrotated basket
        // and then turn with it as children.
        basket.transform.eulerAngles = basketRot;
        for (int i = 0; left.Count > 0; i++)
        {
            yield return null;

            // Each extra basket is shifted by offset times its number: the first extra one by
            // offset, the next by 2*offset.
            basket = Instantiate(this.basket, basketSpawner.transform.position+offset*(i+1), Quaternion.identity).GetComponentInChildren<Basket>();

            left.Modify(q =>
            {
                q.transform.parent = basket.transform;
            });

            packer.Start(basket.itemSpawner.transform.position, 0.45f, basket.area, left.ToArray());
            packer.PackItems(out left, out pareas);
            basket.transform.eulerAngles = basketRot;
        }
        items.Modify(x =>
        {
            x.Unfreeze();
        });
    }
}
