/*
 * Lets a held item be consumed with the left mouse button. It passes the item's stat values to
 * Stats, and if they are accepted it plays a drink or eat sound and runs the eat animation for
 * eattime seconds of real time while the item is marked busy. The player then destroys the item.
 */
using UnityEngine;
using System.Collections;
using System;
public class Eatable : CommandReceiver
{
    void Awake()
    {
        loader = Sing<GlobalLoader>.get;
        clips = new AudioClip[]
        {
            loader.drink,
            loader.eat
        };
        pl = Sing<Player>.get;
        cor = new SingleCoroutine(this);

        itm = GetComponent<Item>();
    }
    private void OnDisable()
    {
        cor.Reset();
    }
    void PlaySound(float[] arr)
    {
        // Slot 0 above slot 1 picks the drink clip, otherwise the eat clip.
        if (arr[0] > arr[1])
        {
            pl.PlaySound(clips[0],0.6f);
        }
        else pl.PlaySound(clips[1], 0.6f);
    }
    public void Eat(Player p)
    {
        // Ignored while the root busier is busy or a previous eat is still running.
        if (rootBusier.busier.busy || cor.started)
            return;
        Stats st = Sing<Stats>.get;
        // Each Stat writes val into slot index, so indexes must be 0 to 3; a repeated index keeps
        // the last value.
        var arr = new float[4]; 
        for (int i = 0; i < stat.Length; i++)
        {
            arr[stat[i].index] = stat[i].val;
        }
        if (st.Replenish(arr))
        {
            PlaySound(arr);
            cor.StartCoroutine(waiter(eattime, p));
        }
    }
    IEnumerator waiter(float seconds,Player p)
    {
        p.itemholder_anim.enabled = true;
        p.itemholder_anim.SetTrigger("eat");
        itm.Busy(ItemBusy.Animate);
        // Realtime wait, so the timing ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(seconds);
        itm.Free(ItemBusy.Animate);
        p.itemholder_anim.SetTrigger("reset");
        p.itemholder_anim.transform.localPosition = p.itemholder_anim_stPos;
        p.itemholder_anim.enabled = false;
        cor.EndCoroutine();

        p.DestroyItem(transform);
    }
    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    public enum FoodType
    {
        None,
        Solid,
        Liquid
    }
    /// <summary>
    /// Picks whichever of slot 0 or 1 holds the largest positive value: 0 gives Liquid, 1 gives
    /// Solid, neither gives None. Example: {0: 0.3, 1: 0.5} gives (0.5, 1), then index 2, which is
    /// Solid.
    /// </summary>
    public FoodType foodType { 
        get
        {
            var max = new ValueTuple<float, int>(0, -1);
            for (int i = 0; i < stat.Length; i++)
            {
                // only take liquid and food in
                if (stat[i].index <= 1 && stat[i].val > max.Item1)
                {
                    max = (stat[i].val, stat[i].index);
                }
            }
            return new FoodType[] { FoodType.None, FoodType.Liquid, FoodType.Solid }[max.Item2 + 1];
        }
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        Eat((Player)source);
    }

    public override string[] rTag => new string[] { };

    public override KeyCode[] kcodes => new KeyCode[] {KeyCode.Mouse0};

    [Serializable]
    public struct Stat
    {
        public int index;
        public float val;
    }
    public Stat[] stat;

    public float eattime = 2.6f;

    Item itm;

    SingleCoroutine cor;
    Player pl;
    GlobalLoader loader;
    AudioClip[] clips;
}
