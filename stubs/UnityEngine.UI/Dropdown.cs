// Stand-in for UnityEngine.UI's Dropdown (Unity is not on this machine): it holds its options and
// value, shows the value's text in its caption and raises onValueChanged when the value changes (not
// SetValueWithoutNotify). A click shows the list: a copy of the template with one toggle per option,
// and a blocker over the canvas that hides it; choosing an option sets the value.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        GameObject list, blocker;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }

        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only a left click opens the list in this stub, whereas Unity's Dropdown calls Show
            // for any click.
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) Show();
        }

        public void Show()
        {
            if (list != null || m_Template == null) return;
            list = CreateDropdownList(m_Template.gameObject);
            list.name = "Dropdown List";
            list.SetActive(true);
            var item = list.GetComponentInChildren<Toggle>(true);
            for (int i = 0; i < m_Options.Count && item != null; i++)
            {
                var toggle = i == 0 ? item : Instantiate(item.gameObject, item.transform.parent).GetComponent<Toggle>();
                var label = toggle.GetComponentInChildren<Text>(true);
                if (label != null) label.text = m_Options[i].text;
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
            blocker = CreateBlocker(canvas());
        }

        public void Hide()
        {
            // This stub destroys the list at once, whereas Unity fades the list out before
            // destroying it and selects the dropdown again.
            if (blocker != null) DestroyBlocker(blocker);
            if (list != null) DestroyDropdownList(list);
            list = blocker = null;
        }

        Canvas canvas()
        {
            var all = GetComponentsInParent<Canvas>();
            return all.Length == 0 ? null : all[all.Length - 1];
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template, template.transform.parent);
        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        // A clear image over the root canvas that hides the list when clicked.
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            // Unlike Unity's blocker, this one gets no Canvas of its own with an overriding
            // sorting order and no Button; a click on its Image reaches BlockerClick, which closes
            // the list.
            var go = new GameObject("Blocker", typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(rootCanvas == null ? null : rootCanvas.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            go.AddComponent<Image>().color = Color.clear;
            go.AddComponent<BlockerClick>().dropdown = this;
            return go;
        }

        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);

        class BlockerClick : MonoBehaviour, IPointerClickHandler
        {
            public Dropdown dropdown;
            public void OnPointerClick(PointerEventData eventData) => dropdown.Hide();
        }
    }
}
