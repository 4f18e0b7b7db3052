/*
 * A Dropdown that replaces the built-in blocker with a custom Blocker. CreateBlocker returns null.
 * CreateDropdownList sets the list height to 50 and creates a Blocker sized from DropdownSettings
 * whose callback closes the list. Closing the list or destroying the component removes the
 * Blocker.
 */
using UnityEngine.UI;
using UnityEngine;

public class ExDropdown : Dropdown
{
    DropdownSettings settings;

    protected override void Start()
    {
        base.Start();
        settings = GetComponent<DropdownSettings>();
    }

    GameObject dropdown;
    Blocker blocker;
    protected override GameObject CreateDropdownList(GameObject template)
    {
        dropdown = base.CreateDropdownList(template);
        RectTransform sr = dropdown.GetComponent<RectTransform>();
        {
            var siz = sr.sizeDelta;
            siz.y = 50;
            sr.sizeDelta = siz;
        }
        // The callback checks that the list still exists before destroying it.
        blocker = Blocker.CreateBlocker(()=> { if (dropdown != null) DestroyDropdownList(dropdown); }, dropdown, gameObject, settings.blockerSize);
        return dropdown;
    }

    protected override void DestroyDropdownList(GameObject dropdownList)
    {
        blocker.DestroyBlocker();
        base.DestroyDropdownList(dropdownList);
    }

    protected override GameObject CreateBlocker(Canvas rootCanvas)
    {
        return null;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (blocker != null)
            blocker.DestroyBlocker();
    }
}
