/*
 * On-screen button that reports Down on press and Up on release to Core under ButtonName; in
 * between, Pressed is sent every frame starting with the second Update after the press, because
 * the first Update only sets stay.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VirtualButton : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public bool pressed;
    public bool stay;

    public string ButtonName;
    public bool Disabled;
   
    void Update()
    {
        if (pressed)
        {
            if (stay)
                IsPressed();
            else
                stay = true;

        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Core.SetButton(ButtonName, ButtonState.Down);
        pressed = true;
        stay = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Core.SetButton(ButtonName, ButtonState.Up);
        pressed = false;
        stay = false;
    }


    public void IsPressed()
    {
        Core.SetButton(ButtonName, ButtonState.Pressed);
    }
}
