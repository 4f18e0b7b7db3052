/*
 * Thin wrappers turning animator and shader property names into integer IDs, with one shader ID
 * cached when the class loads.
 */
using UnityEngine;
public static class HashUtils
{
    public static int HIGHLIGHTS_ID = Animator.StringToHash("_SpecularHighlights");

    public static int GetAnimHash(string value) => Animator.StringToHash(value);

    public static int GetShaderHash(string value) => Shader.PropertyToID(value);
}
