/*
 * Serializable pairing of a sprite with a color, editable in Unity inspectors.
 */
using UnityEngine;

[System.Serializable]
public struct ColoredSprite
{
    public Sprite sprite;
    public Color color;
}
