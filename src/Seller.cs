/*
 * Holds a seller's integer name and rating, plus a random sales count from 20 to 59.
 */
using UnityEngine;
public class Seller {
    public int name;
    public float rating;
    public int sells;
    public Seller(int name, float rating) {
        this.name = name;
        this.rating = rating;
        sells = Random.Range(20,60);
    }
}
