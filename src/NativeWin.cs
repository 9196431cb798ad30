/*
 * Declares the user32 GetClientRect call and the RECT layout it fills, used for the game window's
 * client size.
 */
using System.Runtime.InteropServices;
namespace ZhuBaoTool;

internal static class NativeWin
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left, top, right, bottom;
    }

    [DllImport("user32.dll")]
    public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);
}
