/*
 * Holds an object's cursor type and its code/word labels, and shows or hides them through the
 * MainItemDescriptor singleton. It tracks whether its own label is on screen. When conditDatas has
 * entries, Show also adds the codes of every entry whose condition passes for this GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDescriptor : MonoBehaviour
{
    [Serializable]
    public struct Code
    {
        public string word;
        public int code;

        /// <summary>
        /// Takes the number first and the word second.
        /// </summary>
        public Code(int c, string w)
        {
            word = w;
            code = c;
        }
    }

    public CursorType typ;
    public Code[] codes;
    /// <summary>
    /// Condition datas, script update its self dynamicly (conditData == null => disable dynamic update)
    /// </summary>
    public Dictionary<int, (Code[] codes, Func<GameObject, bool> condition)> conditDatas;
    /// <summary>
    /// True while MainItemDescriptor reports this label as shown.
    /// </summary>
    private bool showed = false;

    public void UpdateData(Code[] cs, CursorType s)
    {
        typ = s;
        codes = cs;
        // A label already on screen is shown again so the new data appears at once.
        if (showed)
        {
            showed = false;
            Show();
        }
    }

    public void Show()
    {
        if (showed) return;
        if (conditDatas != null && conditDatas.Count > 0)
        {
            IEnumerable<Code> codest = new Code[0];
            foreach (var v in conditDatas.Values)
            {
                if (v.condition(gameObject))
                {
                    // Union drops duplicates by value, so a Code in both the base and a
                    // conditional set appears once.
                    codest = codest.Union(v.codes);
                }
            }
            // Shown only if SetLabel accepts the label; otherwise a later Show tries again.
            showed = Sing<MainItemDescriptor>.get.SetLabel(typ, codes.Union(codest).ToArray(), this);
        }
        else
            showed = Sing<MainItemDescriptor>.get.SetLabel(typ, codes, this);
    }

    public void Hide()
    {
        if (!showed) return;
        // showed stays true if HideLabel refuses the request.
        showed = !Sing<MainItemDescriptor>.get.HideLabel(this);
    }

    private void OnDisable()
    {
        // The singleton can be gone during teardown, so hiding is skipped then.
        if (Sing<MainItemDescriptor>.get == null) return;
        Hide();
    }
}
