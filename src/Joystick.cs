/*
 * On-screen touch joystick: pointer events store the touch point in this rect's local space, and
 * Update clamps it to a circle, moves the knob there and writes a direction to two Core axes named
 * axisName plus x and y. After release the point eases back toward the center while both axes read
 * zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public string axisName;
    public RectTransform RectTransform { get { return transform as RectTransform; } }
    public RectTransform JoystickKnub;
    public float KnubRadius = 10f;
    public float SnapBackLerp = 20f;
    bool isDragging = false;
    Vector2 currentAxis = Vector2.zero;

    protected override void Start()
    {
        // Deactivating the object whenever a mouse is present stops Update, so the joystick never
        // drives the axes on such devices.
        if(Input.mousePresent)
            this.gameObject.SetActive(false);
    }
    void Update()
    {
        if(currentAxis != Vector2.zero)
        {
            // If the player is dragging we do not snap back until they release their finger
            if(!isDragging)
            {
                // Each frame covers a fraction of Time.deltaTime times SnapBackLerp of the
                // remaining distance to center.
                currentAxis.x = Mathf.Lerp(currentAxis.x, 0, Time.deltaTime * SnapBackLerp);
                currentAxis.y = Mathf.Lerp(currentAxis.y, 0, Time.deltaTime * SnapBackLerp);
            }

            Vector2 norm = currentAxis.normalized;
            // Each component is clamped to the matching component of the same direction at
            // KnubRadius: with KnubRadius 10 a point at (30, 40) becomes (6, 8), while (3, 4)
            // stays as it is.
            Vector2 offsetRange = KnubRadius * norm;

            // Handle clamping of X
            if (currentAxis.x > 0)
                currentAxis.x = Mathf.Min(offsetRange.x, currentAxis.x);
            else
                currentAxis.x = Mathf.Max(offsetRange.x, currentAxis.x);

            // Handle clamping of Y
            if (currentAxis.y > 0)
                currentAxis.y = Mathf.Min(offsetRange.y, currentAxis.y);
            else
                currentAxis.y = Mathf.Max(offsetRange.y, currentAxis.y);

            // Output is direction only, always unit length while held off-center, so how far the
            // knob is pushed does not change its magnitude; once released it is zero.
            Vector2 axis = isDragging ? currentAxis.normalized : Vector2.zero;
            Core.SetAxis(axisName + "x", axis.x);
            Core.SetAxis(axisName + "y", axis.y);
            
        }
        else
        {
            Core.SetAxis(axisName + "x", 0);
            Core.SetAxis(axisName + "y", 0);
        }

        // The knob sits at the clamped point, so its offset never exceeds KnubRadius.
        JoystickKnub.localPosition = currentAxis;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, eventData.pressEventCamera, out currentAxis);
        isDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, eventData.pressEventCamera, out currentAxis);
        isDragging = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, eventData.pressEventCamera, out currentAxis);
        isDragging = true;
    }
}
