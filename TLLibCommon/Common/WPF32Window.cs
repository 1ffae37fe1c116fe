/*
 * Wraps a native window handle as a WinForms IWin32Window, so WinForms calls that take an owner
 * window can be given a WPF window or control.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ObmeLix.Common {
    public class WPF32Window : System.Windows.Forms.IWin32Window {
        public IntPtr Handle { get; private set; }

        public WPF32Window(IntPtr handle) {
            this.Handle = handle;
        }

        /// <summary>
        /// WindowInteropHelper yields IntPtr.Zero if the window's native handle has not been
        /// created yet.
        /// </summary>
        public WPF32Window(Window window) {
            this.Handle = new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// A control not yet hosted in an HwndSource leaves Handle at IntPtr.Zero.
        /// </summary>
        public WPF32Window(System.Windows.Controls.UserControl ctrl) {
            HwndSource hwndSource = PresentationSource.FromVisual(ctrl) as HwndSource;
            if (hwndSource != null) {
                this.Handle = hwndSource.Handle;
            }
        }
    }
}
