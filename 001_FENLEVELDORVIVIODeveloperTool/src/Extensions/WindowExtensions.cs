/*
 * Win32 interop helpers for WPF windows. RemoveIcon adds the dialog-modal-frame extended style to
 * the native window so the title bar shows no icon, then makes Windows redraw the frame. The
 * ShowDialog overloads set an owner before showing a window modally, and one of them first finds
 * the window that hosts a user control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Extensions
{
    public static class WindowExtensions
    {
        // from winuser.h
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
          int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam,
          IntPtr lParam);

        /// <summary>
        /// WindowInteropHelper.Handle is zero until WPF has created the native window, so this has
        /// an effect only after that point.
        /// </summary>
        public static void RemoveIcon(this Window window)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            // Change the window's extended style to a dialog modal frame (no icon)
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // OR keeps the existing extended styles and only adds the dialog frame. The
            // SetWindowPos call that follows ignores its zero position and size because of the
            // NOMOVE, NOSIZE and NOZORDER flags, and FRAMECHANGED makes the new frame show.
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);

            // Update the window's non-client area to reflect the changes
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                  SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        public static bool? ShowDialog(this Window window, UserControl owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            // Window.GetWindow returns null for a control not yet placed in a window, which makes
            // the other overload throw ArgumentNullException.
            return ShowDialog(window, Window.GetWindow(owner));
        }

        public static bool? ShowDialog(this Window window, Window owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            // Setting Owner before showing keeps the dialog above its owner.
            window.Owner = owner;
            return window.ShowDialog();
        }
    }
}
