// Stand-in for UnityEngine.KeyCode (Unity engine): key identifiers (printable keys use their ASCII
// code, keypad and function keys from 256, modifiers from 300, mouse buttons from 323).
namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Equals = 61,
        LeftBracket = 91, RightBracket = 93, A = 97, D = 100, E = 101, G = 103, P = 112, S = 115, W = 119,
        KeypadEnter = 271, F5 = 286, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }
}
