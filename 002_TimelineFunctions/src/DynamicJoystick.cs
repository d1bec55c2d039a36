/*
 * Makes a joystick whose background appears at the touch point on press, hides on release, and is
 * dragged along when the handle is pulled beyond MoveThreshold.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DynamicJoystick : Joystick
{
    [SerializeField] private float moveThreshold = 1;  

    public float MoveThreshold
    {
        get { return moveThreshold; }
        // Stores the absolute value, so a threshold of -2 is kept as 2.
        set { moveThreshold = Mathf.Abs(value); }
    }

    protected override void Start()
    {
        // Runs the inspector value back through the setter so a negative serialized value is
        // turned positive before the base start-up runs.
        MoveThreshold = moveThreshold;
        base.Start();
        background.gameObject.SetActive(false);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        background.anchoredPosition = ScreenPointToAnchoredPosition(eventData.position);
        background.gameObject.SetActive(true);
        base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        background.gameObject.SetActive(false);
        base.OnPointerUp(eventData);
    }

    protected override void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        // Example: threshold 1, magnitude 1.5, normalised (1,0), radius (100,100) moves the
        // background by (50,0).
        if (magnitude > moveThreshold)
        {
            Vector2 difference = normalised * (magnitude - moveThreshold) * radius;
            background.anchoredPosition += difference;
        }
        base.HandleInput(magnitude, normalised, radius, cam);
    }   
}
