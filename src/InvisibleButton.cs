/*
 * Logs "Clicked" and the object's name on each pointer press, and does nothing else.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InvisibleButton : MonoBehaviour, IPointerDownHandler 
{
    public void OnPointerDown(PointerEventData eventData)
    {
        print("Clicked " + name);
    }
}
