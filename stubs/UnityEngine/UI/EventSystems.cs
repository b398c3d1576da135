// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour, pointer handler interfaces, PointerEventData): no input module; a caller (host or test) builds the event data and calls the handlers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components. The message methods are empty and virtual: the engine calls them
    /// by name, so a subclass's override runs.
    /// </summary>
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>A pointer event: screen position and the camera of the pressed canvas (null for an overlay canvas).</summary>
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }
}
