/*
 * Provides a single list picker drawn with IMGUI. Open takes a title, label/object rows, an anchor
 * rect and a callback, and the window shows those rows until one is clicked or Cancel is pressed.
 * All state is static, so a second Open replaces the first picker's rows and callback. Draw must
 * run on every OnGUI: it auto-closes, sizes the window to the screen, places it by the anchor and
 * stores layout values that DrawWindow reads.
 */
using System;
using System.Collections.Generic;
using LetItGrow.SharedUI;
using UnityEngine;

namespace LetItGrow.UI
{
    public static class InventoryPickerGUI
    {
        private static readonly Color ThemeGold = new Color(0.8f, 0.62f, 0.26f, 1f);
        private const float RowHeight = 26f;
        private const float Width = 470f;
        private const int MaxVisibleRows = 8;

        private static bool _open;
        private static string _title = "";
        private static List<(string Label, object Item)> _rows = new List<(string Label, object Item)>();
        private static Action<object> _onPick;
        private static Vector2 _scroll;
        private static Rect _anchor;

        public static bool IsOpen
        {
            get
            {
                return _open;
            }
        }

        public static void Open(string title, List<(string Label, object Item)> rows, Rect anchor, Action<object> onPick)
        {
            _title = title;
            // A null list becomes an empty one, so the row counting in Draw and DrawWindow needs
            // no null check.
            _rows = rows ?? new List<(string Label, object Item)>();
            _anchor = anchor;
            _onPick = onPick;
            _scroll = Vector2.zero;
            _open = true;
        }

        public static void Close()
        {
            _open = false;
            // Clearing the callback means a late click cannot reach the caller that opened the
            // picker.
            _onPick = null;
        }

        public static void FollowAnchor(Rect anchor)
        {
            // Only an anchor wider than 1 is followed. A narrow anchor is a centre point that
            // stays where Open put it.
            if (_open && _anchor.width > 1f)
            {
                _anchor = anchor;
            }
        }

        private static Rect Place(float width, float height)
        {
            float x;
            float y;
            // The window goes right of the anchor if it fits with a 10px gap, else left, else at
            // the anchor's x. Example: on a 1920 screen with width 550 and anchor x 1200..1500,
            // right needs 2060, so left gives x = 640.
            if (_anchor.width > 1f)
            {
                if (_anchor.xMax + 10f + width <= Screen.width)
                {
                    x = _anchor.xMax + 10f;
                }
                else if (_anchor.x - 10f - width >= 0f)
                {
                    x = _anchor.x - 10f - width;
                }
                else
                {
                    x = _anchor.x;
                }
                y = _anchor.y;
            }
            else
            {
                x = _anchor.x - width / 2f;
                y = _anchor.y - height / 2f;
            }
            // Mathf.Max stops the bound going negative when the window exceeds the screen, which
            // pins it to 0.
            x = Mathf.Clamp(x, 0f, Mathf.Max(0f, Screen.width - width));
            y = Mathf.Clamp(y, 0f, Mathf.Max(0f, Screen.height - height));
            return new Rect(x, y, width, height);
        }

        // Polled every frame; the picker closes when the inventory or the game menu comes up.
        public static void Draw()
        {
            if (Player.m_localPlayer != null && _open)
            {
                if (InventoryGui.IsVisible() || Menu.IsVisible())
                {
                    Close();
                }
            }

            if (!_open)
            {
                return;
            }

            GiltFrameTheme.EnsureBuilt(ThemeGold);
            _margin = 40f;
            float chromeHeight = TitleHeight + FooterHeight + 2f * _margin;
            // Chrome is 28 + 36 + 80 = 144. With a screen height of 1080 this gives (1080 - 20 -
            // 144 - 20) / 26 = 34 rows, so the cap of 8 wins.
            int visibleFit = Mathf.Max(1, Mathf.FloorToInt((Screen.height - NoteHeight - chromeHeight - NoteHeight) / RowHeight));
            // The Max(1, count) keeps one row for the "(nothing found)" label when the list is
            // empty.
            _visibleRows = Mathf.Min(Mathf.Min(MaxVisibleRows, visibleFit), Mathf.Max(1, _rows.Count));
            _overflow = _rows.Count > _visibleRows;
            float width = Mathf.Min(Width + 2f * _margin, Screen.width);
            // For example, 3 rows give 144 + 78 = 222. 12 rows show 8, overflow, and give 144 +
            // 208 + 20 = 372.
            float height = chromeHeight + _visibleRows * RowHeight + (_overflow ? NoteHeight : 0f);
            int id = "LetItGrow_InventoryPicker".GetHashCode();
            _size = new Vector2(width, height);
            GUI.Window(id, Place(width, height), DrawWindow, GUIContent.none, GUIStyle.none);
            GUI.BringWindowToFront(id);
        }

        private static Vector2 _size;
        private static int _visibleRows;
        private static bool _overflow;
        private static float _margin;
        private const float TitleHeight = 28f;
        private const float FooterHeight = 36f;
        private const float NoteHeight = 20f;

        private static void DrawWindow(int id)
        {
            Rect rect = new Rect(0f, 0f, _size.x, _size.y);
            GiltFrameTheme.DrawPanelFill(rect);
            GiltFrameTheme.DrawFrame(rect);
            GUILayout.BeginArea(new Rect(_margin, _margin, rect.width - 2f * _margin, rect.height - 2f * _margin));
            GUILayout.Label(_title, GiltFrameTheme.Header);
            _scroll = GUILayout.BeginScrollView(_scroll, false, _overflow, GUIStyle.none, GUI.skin.verticalScrollbar, GUI.skin.scrollView, GUILayout.Height(_visibleRows * RowHeight));
            if (_rows.Count == 0)
            {
                GUILayout.Label("(nothing found)", GiltFrameTheme.Note);
            }
            (string Label, object Item)? picked = null;
            foreach ((string Label, object Item) row in _rows)
            {
                if (GUILayout.Button(row.Label, GiltFrameTheme.Row, GUILayout.Height(RowHeight)))
                {
                    // The click is only recorded here. It is acted on after EndArea, so every
                    // layout group is closed before any state changes.
                    picked = row;
                }
            }
            GUILayout.EndScrollView();
            if (_overflow)
            {
                GUILayout.Label(_rows.Count + " to choose from - scroll for more", GiltFrameTheme.Note, GUILayout.Height(NoteHeight));
            }
            bool cancel = GUILayout.Button("Cancel", GiltFrameTheme.Button);
            GUILayout.EndArea();

            if (picked.HasValue)
            {
                // The handler is kept first because Close clears _onPick. If the callback calls
                // Open, that new picker stays open, because Close has already run.
                Action<object> handler = _onPick;
                Close();
                if (handler != null)
                {
                    handler(picked.Value.Item);
                }
            }
            else if (cancel)
            {
                Close();
            }
        }
    }
}
