/*
 * Builds a buyer review for a finished sale. It picks a text id and a 0 to 5 rating from
 * durabilityMatch, then lowers the rating and switches the text when the listed state is above the
 * state of the sent item's durability.
 */
using System;
using UnityEngine;
public struct Review {
    private static float[] textThreshold = new float[] { 0.4f, 0.9f, 1.2f, 999f };
    private static readonly int[][] texts = new int[][] {
        new int[] { 800, 801, 802, 804, 805 },
        new int[] { 806, 807, 808, 809, 810, 811, 812 },
        new int[] { 813, 814, 815, 816 },
        new int[] { 817, 818, 819, 820, 821, 822, 823, 824, 825, 826 }
    };

    public int name;
    public DayCycle.Data dat;
    public float rating;
    public string prodName;
    public int reviewtext;
    public Texture2D image;

    public Review(int personName, SellItem sellItem) {
        image = sellItem.image;
        dat = Sing<DayCycle>.get.sData;
        name = personName;
        prodName = sellItem.name;
        reviewtext = Utils.random(texts[0]);
        // Takes the first bucket whose threshold is not below durabilityMatch, so 0.5 falls in the
        // second bucket and 999 catches anything higher.
        for (int i = 0; i < textThreshold.Length; i++) {
            if (sellItem.durabilityMatch <= textThreshold[i]) {
                reviewtext = Utils.random(texts[i]);
                break;
            }
        }
        if (sellItem.durabilityMatch > 1.2f) {
            rating = 5f;
        } else {
            // For example, durabilityMatch 0.5 gives 2.5 scaled by 0.85 to 1, so a rating from
            // 2.125 to 2.5.
            rating = 5f * Mathf.Clamp01(sellItem.durabilityMatch) * UnityEngine.Random.Range(0.85f, 1f);
        }
        var state = Ibay.GetState(sellItem.durab);
        if (sellItem.itmstate > state) {
                rating -= (sellItem.itmstate - state) / 1.3f * UnityEngine.Random.Range(0.8f, 1.2f);
            if (rating < 0f) rating = 0f;
                reviewtext = UnityEngine.Random.Range(827, 833);
        }
    }
}
