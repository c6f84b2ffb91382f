// Stand-in of Unity's UnityEngine.Tizen.Window: the native window handle that the Tizen AdLib
// library attaches its ads to. There is no window here, so the handle is a fixed non-zero value.
using System;

namespace UnityEngine.Tizen
{
    public static class Window
    {
        public static IntPtr windowHandle { get { return new IntPtr(1); } }
    }
}
