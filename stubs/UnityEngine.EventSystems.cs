// Stand-in written for this project: replaces Unity's UnityEngine.EventSystems input modules (the bases of
// Teclado_Furuno, a StandaloneInputModule) and UnityEngine.Touch/TouchPhase. A touch press and release
// is turned into a click of mouse button 0 at the touch point, read through Input.* as a real click.
namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseInput
    {
        public Vector2 mousePosition { get { return HostInput.mousePosition; } }
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        BaseInput m_DefaultInput;
        public BaseInput input { get { return m_DefaultInput ?? (m_DefaultInput = new BaseInput()); } }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            pressed = input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            return new PointerEventData { position = input.position };
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        PointerEventData toque;
        bool toquePressionado, toqueSolto;

        // The touch becomes a mouse click at its point on the next frame: the loop runs FixedUpdate before every
        // Update and clears a frame's button events at its end, so every script's Update then sees
        // Input.GetMouseButtonDown(0) once, as it sees a click made between frames.
        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            toque = pointerEvent; toquePressionado = pressed; toqueSolto = released;
        }

        void FixedUpdate()
        {
            if (toque == null) return;
            HostInput.mousePosition = toque.position;
            if (toquePressionado) HostInput.MouseDown(0);
            if (toqueSolto) HostInput.MouseUp(0);
            toque = null;
        }
    }
}
