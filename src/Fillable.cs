/*
 * Holds a liquid level for a container, bounded by maxCapacity, together with its cap. The cap
 * works in one of two modes: Batch drives a Cap object, and Separately toggles the cap renderer.
 * Open shows the opening and returns the Fill delegate for a filler to call with amounts, and End
 * restores the cap. The highlighter condition only passes while the player holds a Canister of the
 * same fill type. CarSaveData reads and writes the level directly.
 */
using System;
using UnityEngine;

public class Fillable : MonoBehaviour {

    public CapMode capMode = CapMode.Separately;
    public float maxCapacity = 4;
    /// <summary>
    /// Not clamped against maxCapacity until a Use or Fill call runs.
    /// </summary>
    private float litres = 10;
    private ItemHighlight highlighter;

    public int id;
    private Cap cap;

    public FillType filltyp;
    public MeshFilter mainfilter;
    public MeshRenderer cap_obj;
    public Rigidbody rb;
    public bool closed = false;

    public float currentLitres { get { return litres; } }

    private void Start() {
        if ((highlighter = GetComponent<ItemHighlight>()) == null) {
            highlighter = gameObject.AddComponent<ItemHighlight>();
        }
        highlighter.outlined = false;
        highlighter.SetData(2.6f, new ItemDescriptor.Code[] { }, CursorType.Cap, new string[] { Tags.interact });
        Player pl = Sing<Player>.@get;
        highlighter.AddConditionedData(7210, new ItemDescriptor.Code[]{
                new ItemDescriptor.Code(7210, "MouseHit")
            },
            x => {
                Item i;
                Canister c;
                // The assignments inside the condition let each check reuse the previous result; a
                // null item or a missing Canister stops evaluation early.
                return (i = pl.GetCurrentItem()) != null && (c = i.GetComponent<Canister>()) != null && c.filltype == filltyp;
            });
        rb = GetComponent<Rigidbody>();
        // In Batch mode the cap starts closed. Any mode other than Batch or Separately gets no cap
        // handling in Open and End.
        if (capMode == CapMode.Batch) {
            cap = new Cap(mainfilter, id, Cap.Tag.Other, cap_obj.gameObject);
            cap.Open(false);
        }
    }

    public void Close(bool state) {
        closed = state;
    }

    public Func<float, bool> Open() {
        if (capMode == CapMode.Batch) {
            cap.Open(true);
        }
        if (capMode == CapMode.Separately) {
            cap_obj.enabled = false;
        }
        return Fill;
    }

    public void End() {
        if (capMode == CapMode.Batch) {
            cap.Open(false);
        }
        if (capMode == CapMode.Separately) {
            cap_obj.enabled = true;
        }

    }

    public bool Request() {
        // Uses a 0.01 tolerance. For example, with maxCapacity 4 and litres 3.995 the room is
        // 0.005, so it returns false.
        return maxCapacity - litres > 0.01f;
    }

    public void Use(float val) {
        // Draining below zero stops at 0; a negative val adds liquid, up to maxCapacity.
        litres = Mathf.Clamp(litres - val, 0, maxCapacity);
    }

    private bool Fill(float value) {
        if (maxCapacity - litres <= 0.01f) {
            return false;
        }
        else {
            // The level is clamped, but the full value is still passed on. For example, litres 3.5
            // plus value 1 stores 4, while CollectFuel receives 1.
            litres = Mathf.Clamp(litres + value, 0, maxCapacity);
            if (filltyp == FillType.Fuel) Sing<GlobalLoader>.@get.CollectFuel(value);
            return true;
        }
    }

    /// <summary>
    /// Holds a reference to the component. SetLitres writes the field without clamping.
    /// </summary>
    public struct CarSaveData {
        private Fillable fill;

        public CarSaveData(Fillable fl) {
            fill = fl;
        }

        public void SetLitres(float litres) {
            fill.litres = litres;
        }

        public float GetLitres() {
            return fill.litres;
        }
    }
}
