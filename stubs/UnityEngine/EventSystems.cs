// Stand-in for the engine's event system interfaces (UnityEngine.EventSystems): the pointer
// handlers a UI behaviour implements; the host or a test calls them in place of touches.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
