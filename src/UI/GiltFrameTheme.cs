using UnityEngine;

namespace LetItGrow.SharedUI
{
    /// <summary>
    /// The shared look of the mod's panels: a dark parchment fill inside a gilt frame, a title
    /// band, and the text and button styles drawn on it. Plain IMGUI; the textures are 1x1 colours
    /// and everything is built once per theme colour.
    /// </summary>
    public static class GiltFrameTheme
    {
        /// <summary>Height of the title band at the top of a window.</summary>
        public const float TitleHeight = 28f;

        /// <summary>Width of the gilt frame lines.</summary>
        private const float FrameWidth = 2f;

        /// <summary>Space between the frame and the body's content.</summary>
        private const float Padding = 12f;

        private static readonly Color FillColour = new Color(0.11f, 0.09f, 0.06f, 0.96f);
        private static readonly Color TitleColour = new Color(0.18f, 0.14f, 0.08f, 1f);
        private static readonly Color TextColour = new Color(0.92f, 0.87f, 0.74f, 1f);
        private static readonly Color NoteColour = new Color(0.75f, 0.71f, 0.62f, 1f);
        private static readonly Color ButtonColour = new Color(0.24f, 0.19f, 0.11f, 1f);

        private static bool _built;
        private static Color _gold;
        private static Texture2D _fill;
        private static Texture2D _frame;
        private static Texture2D _title;
        private static Texture2D _button;
        private static Texture2D _primary;
        private static GUIStyle _titleStyle;

        /// <summary>Section headings inside a panel.</summary>
        public static GUIStyle Header;
        /// <summary>Explanatory text, wrapped and quieter than the rest.</summary>
        public static GUIStyle Note;
        /// <summary>A whole-width clickable list row.</summary>
        public static GUIStyle Row;
        /// <summary>An ordinary button.</summary>
        public static GUIStyle Button;
        /// <summary>The highlighted button: the current choice, or a linked row.</summary>
        public static GUIStyle Primary;
        /// <summary>A one-line value or status label.</summary>
        public static GUIStyle Value;

        /// <summary>
        /// Builds the textures and styles for this gold, once; a call with another colour
        /// rebuilds them. Call it inside OnGUI, where GUI.skin is available.
        /// </summary>
        public static void EnsureBuilt(Color gold)
        {
            if (_built && _gold == gold && _fill != null)
            {
                return;
            }
            _gold = gold;
            _fill = Solid(FillColour);
            _frame = Solid(gold);
            _title = Solid(TitleColour);
            _button = Solid(ButtonColour);
            _primary = Solid(gold);

            _titleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                normal = { textColor = gold }
            };
            Header = new GUIStyle(GUI.skin.label)
            {
                fontSize = 15,
                fontStyle = FontStyle.Bold,
                richText = true,
                normal = { textColor = gold }
            };
            Note = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = true,
                richText = true,
                normal = { textColor = NoteColour }
            };
            Value = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                richText = true,
                alignment = TextAnchor.MiddleLeft,
                normal = { textColor = TextColour }
            };
            Button = new GUIStyle(GUI.skin.button)
            {
                fontSize = 13,
                richText = true,
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(8, 8, 4, 4),
                normal = { background = _button, textColor = TextColour }
            };
            Primary = new GUIStyle(Button)
            {
                fontStyle = FontStyle.Bold,
                normal = { background = _primary, textColor = FillColour }
            };
            Row = new GUIStyle(Button)
            {
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(10, 10, 4, 4)
            };
            _built = true;
        }

        /// <summary>A whole window: fill, frame and a title band with the title centred in it.</summary>
        public static void DrawWindow(Rect rect, string title)
        {
            DrawPanelFill(rect);
            Rect band = new Rect(rect.x + FrameWidth, rect.y + FrameWidth, rect.width - 2f * FrameWidth, TitleHeight);
            GUI.DrawTexture(band, _title);
            GUI.DrawTexture(new Rect(band.x, band.yMax, band.width, 1f), _frame);
            GUI.Label(band, title ?? "", _titleStyle);
            DrawFrame(rect);
        }

        /// <summary>The dark fill behind a panel.</summary>
        public static void DrawPanelFill(Rect rect)
        {
            GUI.DrawTexture(rect, _fill);
        }

        /// <summary>The gilt frame along the four edges of the rect.</summary>
        public static void DrawFrame(Rect rect)
        {
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, FrameWidth), _frame);
            GUI.DrawTexture(new Rect(rect.x, rect.yMax - FrameWidth, rect.width, FrameWidth), _frame);
            GUI.DrawTexture(new Rect(rect.x, rect.y, FrameWidth, rect.height), _frame);
            GUI.DrawTexture(new Rect(rect.xMax - FrameWidth, rect.y, FrameWidth, rect.height), _frame);
        }

        /// <summary>The area inside a window drawn by DrawWindow, below its title band.</summary>
        public static Rect Body(Rect rect)
        {
            float top = FrameWidth + TitleHeight + Padding;
            return new Rect(rect.x + FrameWidth + Padding, rect.y + top,
                Mathf.Max(0f, rect.width - 2f * (FrameWidth + Padding)),
                Mathf.Max(0f, rect.height - top - FrameWidth - Padding));
        }

        private static Texture2D Solid(Color colour)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, colour);
            texture.Apply();
            return texture;
        }
    }
}
