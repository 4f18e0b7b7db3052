/*
 * Lets the player flip a parent ISwitchable by raycast within 1.8 units and keeps the
 * ItemHighlight prompt in step. Start finds the target and builds the two prompt sets. OnRaycast
 * toggles the target, and StartRaycast refreshes the prompt when the state changed elsewhere.
 */
using UnityEngine;

public class Switcher : Raycast {

    const float castDistance = 1.8f;

    public interface ISwitchable
    {
        bool swEnabled { get; }

        void Switch(bool state);
    }

    ISwitchable block;

    ItemHighlight highlighter;

    ItemDescriptor.Code[] toenab;
    ItemDescriptor.Code[] todisab;

    public override void OnRaycast(float dist)
    {
        if (dist > castDistance)
            return;
        block.Switch(!block.swEnabled);
        UpdateHighlighter();
    }

    public override void StartRaycast(float dist)
    {
        base.StartRaycast(dist);
        // runned caches the state last shown, so the prompt is refreshed only after a change.
        if (runned != block.swEnabled)
            UpdateHighlighter();
    }

    void UpdateHighlighter()
    {
        runned = block.swEnabled;
        // An enabled block shows the disable prompt, and a disabled one shows the enable prompt.
        highlighter.UpdateData(block.swEnabled ? todisab : toenab, CursorType.Take);
    }

    bool runned = false;

    void Start()
    {
        block = GetComponentInParent<ISwitchable>();

        highlighter = gameObject.AddComponent<ItemHighlight>();
        toenab = new ItemDescriptor.Code[]
            {
                new ItemDescriptor.Code(){code = 8811, word = "Interact"}
            };
        todisab = new ItemDescriptor.Code[]
            {
                new ItemDescriptor.Code(){code = 8812, word = "Interact"}
            };

        highlighter.outlined = false;
        highlighter.SetData(castDistance, toenab, CursorType.Take, manualtags);
    }
}
