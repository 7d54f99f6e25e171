// Stand-in for UnityEngine.Application, Screen, Cursor, CursorLockMode and SystemInfo (Unity engine).
// Host hooks: SystemInfo.graphicsDeviceType (the host sets GraphicsDeviceType.Null for a dedicated
// server), Application.isBatchMode.

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isBatchMode { get; set; }
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public static partial class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Direct3D11;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4 }
}
