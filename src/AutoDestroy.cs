/*
 * Destroys its GameObject time seconds after Start, measured by WaitForSeconds in scaled game
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    public float time;

    void Start()
    {
        StartCoroutine(autodestr());
    }

    IEnumerator autodestr()
    {
        yield return new WaitForSeconds(time);
        UnityEngine.Object.Destroy(this.gameObject);
    }
}
