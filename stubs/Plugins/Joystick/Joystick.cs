// Replaces the Joystick Pack's base Joystick. Canvas: screen-space overlay at scale 1, so the joystick's
// anchoredPosition is its screen position and the background's is relative to it.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float Horizontal { get { return input.x; } }
    public float Vertical { get { return input.y; } }
    public Vector2 Direction { get { return new Vector2(Horizontal, Vertical); } }

    [SerializeField] protected RectTransform background;
    [SerializeField] protected RectTransform handle;
    protected RectTransform baseRect;

    private Vector2 input = Vector2.zero;

    protected virtual void Start()
    {
        baseRect = GetComponent<RectTransform>();
        if (handle != null)
            handle.anchoredPosition = Vector2.zero;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        Vector2 centre = BaseScreenPosition() + background.anchoredPosition;
        Vector2 radius = background.sizeDelta / 2;
        input = (eventData.position - centre) / radius;
        HandleInput(input.magnitude, input.normalized, radius, null);
        if (handle != null)
            handle.anchoredPosition = input * radius;
    }

    /// <summary>
    /// There is no dead zone and cam is unused: the Joystick Pack zeroes input at or below its dead
    /// zone, while here only input beyond the background's radius changes, cut to length 1.
    /// </summary>
    protected virtual void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude > 1)
            input = normalised;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
        if (handle != null)
            handle.anchoredPosition = Vector2.zero;
    }

    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        return screenPosition - BaseScreenPosition();
    }

    Vector2 BaseScreenPosition()
    {
        return baseRect != null ? baseRect.anchoredPosition : Vector2.zero;
    }
}
