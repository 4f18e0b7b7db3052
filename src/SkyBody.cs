/*
 * Serializable sky settings: body and spawner transforms, radius, height, a Y range, and timer
 * with spawn time.
 */
using UnityEngine;

[System.Serializable]
public struct SkyBody
{
    public Transform[] bodys;
    public Transform[] spawners;
    public float Radius;
    public float Height;
    public float Yrange;
    public float timer;
    public float spawntime;
}
