/*
 * Calls OnPress once per frame for as long as the pointer is held on this object. Releasing,
 * leaving the object or disabling it ends the repeat, so the rate depends on the frame rate.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PressButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public Action OnPress;
    private bool isPressed = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPressed = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }

    private void OnDisable()
    {
        isPressed = false;
    }

    private void Update()
    {
        if (isPressed)
        {
            if (OnPress != null)
            {
                OnPress();
            }
        }
    }
}
