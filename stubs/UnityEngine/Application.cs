// Stand-in for UnityEngine.Application, Screen, Cursor, CursorLockMode and SystemInfo (Unity engine).
// Host hooks: Screen.SetResolution / width / height, SystemInfo.graphicsDeviceType (the host sets
// GraphicsDeviceType.Null for a dedicated server), Application.isBatchMode.
using System;

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isBatchMode { get; set; }
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string productName { get; set; } = "Valheim";
        public static string version { get; set; } = "0.0.0";
        public static string unityVersion => "2022.3.stand-in";
        public static int targetFrameRate { get; set; } = -1;
        public static bool isQuitting { get; private set; }
        public static event Action quitting;
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            quitting?.Invoke();
        }
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = Math.Max(1, w); height = Math.Max(1, h); }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public static partial class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Direct3D11;
        public static string deviceName => System.Environment.MachineName;
        public static string operatingSystem => System.Environment.OSVersion.ToString();
        public static int processorCount => System.Environment.ProcessorCount;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21, Metal = 16 }
}
