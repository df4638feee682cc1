// Stand-in for Unity's UI event system types (UnityEngine.EventSystems), written for this project; not Unity's code.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public struct RaycastResult
    {
        public Vector2 screenPosition;
    }

    /// <summary>
    /// Unlike Unity's PointerEventData, this class has no BaseEventData base and holds only the
    /// current raycast.
    /// </summary>
    public class PointerEventData
    {
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}
