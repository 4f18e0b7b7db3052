using System.Collections.Generic;
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The player's needs, each 0..1 where 1 is satisfied: thirst (0), hungry (1), smile (2) and
/// toilet (3). They run down with time; food, drink and the toilet replenish them. Also keeps the
/// totals eaten (kg), drunk (l) and walked (km), and which books were read and when.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Stats : MonoBehaviour, ISaveable
{
    [JsonProperty] float[] needs = { 1, 1, 1, 1 };
    /// <summary>
    /// Seconds a need takes to run down from 1 to 0, by index.
    /// </summary>
    public float[] needTimes = { 1400, 2100, 4200, 1800 };

    public float thirst => needs[0];
    public float hungry => needs[1];
    public float smile => needs[2];
    public float toilet => needs[3];

    [JsonProperty] public float antistress = 1;
    [JsonProperty] public float erudition = 0;
    [JsonProperty] public float eated, drinked, kilometres;

    // A full hunger bar is 1 kg of food, a full thirst bar 2 l of water.
    const float kgPerHunger = 1, litresPerThirst = 2;
    const float baseWeight = 70;

    [JsonProperty] Dictionary<int, int> bookReads = new Dictionary<int, int>();
    [JsonProperty] Dictionary<int, int> bookDays = new Dictionary<int, int>();
    public int readsPerBook = 3;
    public float eruditionPerRead = 0.05f;

    public Save.Saver saver => m_saver;
    Save.Saver m_saver;

    void Awake()
    {
        m_saver = new Save.Saver(this);
    }

    void Update()
    {
        for (int i = 0; i < needs.Length; i++)
            needs[i] = Mathf.Clamp01(needs[i] - Time.deltaTime / needTimes[i]);
        // Stress resistance follows the mood within ten minutes.
        antistress = Mathf.MoveTowards(antistress, smile, Time.deltaTime / 600);
    }

    /// <summary>
    /// Adds vals[i] to need i; negative values take away. Refused, changing nothing, when no
    /// positive value would raise a need that is not yet full. Eaten and drunk totals grow by the
    /// hunger and thirst given.
    /// </summary>
    public bool Replenish(params float[] vals)
    {
        bool any = false, gains = false;
        for (int i = 0; i < vals.Length; i++)
        {
            any |= vals[i] > 0;
            gains |= vals[i] > 0 && needs[i] < 1;
        }
        if (any && !gains) return false;
        for (int i = 0; i < vals.Length; i++)
            needs[i] = Mathf.Clamp01(needs[i] + vals[i]);
        if (vals.Length > 0 && vals[0] > 0) drinked += vals[0] * litresPerThirst;
        if (vals.Length > 1 && vals[1] > 0) eated += vals[1] * kgPerHunger;
        return true;
    }

    /// <summary>
    /// Sets need index to val directly, counting nothing into the totals.
    /// </summary>
    public void SetValNT(int index, float val)
    {
        needs[index] = Mathf.Clamp01(val);
    }

    /// <summary>
    /// Fed and watered is strong.
    /// </summary>
    public float GetStrength() => (thirst + hungry) / 2;

    /// <summary>
    /// Kilograms: a base weight, up with what was eaten, down with the distance walked.
    /// </summary>
    public float GetWeight() => Mathf.Max(50, baseWeight + eated * 0.05f - kilometres * 0.05f);

    /// <summary>
    /// movement is this frame's step in metres.
    /// </summary>
    public void OvercomePath(Vector3 movement)
    {
        kilometres += movement.magnitude / 1000;
    }

    #region Books
    /// <summary>
    /// A book can be read readsPerBook times; after that it has nothing more to give.
    /// </summary>
    public bool AllowRead(BookRead book, bool showError)
    {
        bookReads.TryGetValue(book.bookName, out int reads);
        if (reads < readsPerBook) return true;
        if (showError) Sing<ErrorHandler>.get.ShowError(279, ErrorType.Neutral, false);
        return false;
    }

    /// <summary>
    /// Counts one reading of the book and adds to erudition; false when the book may not be read.
    /// </summary>
    public bool OnEndRead(BookRead book, bool showMessage)
    {
        if (!AllowRead(book, showMessage)) return false;
        bookReads.TryGetValue(book.bookName, out int reads);
        bookReads[book.bookName] = ++reads;
        erudition = Mathf.Clamp01(erudition + eruditionPerRead);
        if (showMessage) Sing<ErrorHandler>.get.ShowError(reads < readsPerBook ? 281 : 282, ErrorType.Positive, false);
        foreach (var exp in book.GetComponents<BookRead.IBookExperience>())
            exp.OnEndRead(book);
        return true;
    }

    public bool ReadedToday(int book) => bookDays.TryGetValue(book, out int day) && day == Sing<DayCycle>.get.GetDay();

    public void ReadForToday(int book)
    {
        bookDays[book] = Sing<DayCycle>.get.GetDay();
    }
    #endregion

    /// <summary>
    /// The wear as the player can tell it: rounded to steps of precision, so a rough eye sees
    /// only a few levels.
    /// </summary>
    public static float CalculateWearTearWithPrecision(float weartear, float precision)
    {
        return Mathf.Clamp01(Mathf.Round(weartear / precision) * precision);
    }
}
