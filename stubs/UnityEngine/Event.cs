// Stand-in for UnityEngine.Event and EventType (Unity engine): the IMGUI event of the current OnGUI
// pass (Event.current is null outside OnGUI).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12,
        ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21,
    }

    public sealed partial class Event
    {
        public EventType m_type;
        public EventType m_rawType;
        public Vector2 m_mousePosition;
        public Vector2 m_delta;
        public int m_button;
        public KeyCode m_keyCode;
        public int m_clickCount;

        public Event() { }
        public Event(EventType type) { m_type = m_rawType = type; }

        public static Event current { get; set; }

        public EventType type { get => m_type; set => m_type = value; }
        public EventType rawType => m_rawType;
        public Vector2 mousePosition { get => m_mousePosition; set => m_mousePosition = value; }
        public Vector2 delta { get => m_delta; set => m_delta = value; }
        public int button { get => m_button; set => m_button = value; }
        public KeyCode keyCode { get => m_keyCode; set => m_keyCode = value; }
        public int clickCount { get => m_clickCount; set => m_clickCount = value; }
        public bool isMouse => m_type == EventType.MouseDown || m_type == EventType.MouseUp || m_type == EventType.MouseMove || m_type == EventType.MouseDrag;
        public bool isKey => m_type == EventType.KeyDown || m_type == EventType.KeyUp;
        public bool shift => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        public bool control => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        public bool alt => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

        /// <summary>Marks the event as used: later controls in this pass see EventType.Used.</summary>
        public void Use() => m_type = EventType.Used;
        public override string ToString() => $"Event:{m_type} {m_mousePosition}";
    }
}
