using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Moves a window with the finger. Window.DragMove needs the left mouse button down, which a
    /// touch does not give; Windows' own move loop follows the touch instead.
    /// </summary>
    public static class DragMoveWindowHelper
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;
        private const int HTCAPTION = 0x0002;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Starts moving window as if its caption were pressed; returns when the touch is lifted.
        /// </summary>
        public static void DragMove(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            ReleaseCapture();
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_MOVE + HTCAPTION), IntPtr.Zero);
        }
    }
}
