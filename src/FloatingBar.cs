/*
 * Works as a vertical slider driven by the left mouse button. On press or drag, the pointer's
 * screen position is converted into the bar's local space and the vertical fraction is stored as
 * progress. That value is then shown as the image fill and broadcast through onChange.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class FloatingBar : MonoBehaviour, IDragHandler, IPointerDownHandler {

    public float progress { get; private set; }
    [SerializeField]
    private Image imag;
    public BarEvent onChange;
    private Player pl;
    private RectTransform rect;

    [System.Serializable]
    public class BarEvent : UnityEvent<float> { }

    private void Awake() {
        pl = Sing<Player>.@get;
        rect = (RectTransform)transform;
    }

    /// <summary>
    /// Every call fires onChange, including calls made from code rather than from the pointer.
    /// </summary>
    public void SetProgress(float prg){
        progress = prg;
        imag.fillAmount = progress;
        onChange.Invoke(progress);
    }

    void SetPosition(Vector2 mousePositon){
        // The conversion uses the player's camera and gives up if the point cannot be projected
        // onto the rect's plane.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, mousePositon, pl.cam, out var localPoint))
            return;

        var a = rect.rect;
        // Local coordinates are relative to the pivot, so adding 0.5 maps the centre to 0.5 for a
        // centred pivot. For example, a height of 200 and a local y of 50 gives 0.75. Points
        // outside the rect produce values below 0 or above 1.
        localPoint = new Vector2(localPoint.x / a.width + 0.5f, localPoint.y/ a.height + 0.5f);
        SetProgress(localPoint.y);
    }

    //Drag bar
    public void OnDrag(PointerEventData eventData) {
        // A button value of 0 is the left mouse button.
        if (eventData.button != 0)
            return;

        SetPosition(eventData.position);
    }
    public void OnPointerDown(PointerEventData eventData) {
        if (eventData.button != 0)
            return;

        SetPosition(eventData.position);
    }
}
