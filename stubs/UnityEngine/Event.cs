// Stand-in for UnityEngine.Event and EventType (Unity engine): the IMGUI event of the current OnGUI
// pass (Event.current is null outside OnGUI).
namespace UnityEngine
{
    public enum EventType { MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8, Used = 12 }

    public sealed partial class Event
    {
        public EventType m_type;
        public Vector2 m_mousePosition;
        public Vector2 m_delta;

        public Event(EventType type) { m_type = type; }

        public static Event current { get; set; }

        public EventType type => m_type;
        public Vector2 mousePosition => m_mousePosition;

        /// <summary>Marks the event as used: later controls in this pass see EventType.Used.</summary>
        public void Use() => m_type = EventType.Used;
    }
}
