using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
    internal delegate bool HookEventHandler(object sender, HookEventArgs e);

    internal class HookEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Mouse hook for a window: while input is hidden, a mouse press outside the window (and
    /// outside popups) calls the handler; the press is consumed when the handler returns false.
    /// Done in process with a message filter on the application.
    /// </summary>
    internal static class Utils
    {
        private static readonly Dictionary<IntPtr, MouseHook> hooks = new Dictionary<IntPtr, MouseHook>();

        internal static void StartHookingMouseInput(bool hide, IntPtr hwnd, HookEventHandler handler)
        {
            StopHookingMouseInput(hwnd);
            MouseHook hook = new MouseHook(hwnd, hide, handler);
            hooks[hwnd] = hook;
            Application.AddMessageFilter(hook);
        }

        internal static void StopHookingMouseInput(IntPtr hwnd)
        {
            MouseHook hook;
            if (hooks.TryGetValue(hwnd, out hook))
            {
                hooks.Remove(hwnd);
                Application.RemoveMessageFilter(hook);
            }
        }

        internal static void ToHideMouseInput(bool hide, IntPtr hwnd)
        {
            MouseHook hook;
            if (hooks.TryGetValue(hwnd, out hook))
                hook.hide = hide;
        }

        private class MouseHook : IMessageFilter
        {
            private readonly IntPtr hwnd;
            private readonly HookEventHandler handler;
            internal bool hide;

            internal MouseHook(IntPtr hwnd, bool hide, HookEventHandler handler)
            {
                this.hwnd = hwnd;
                this.hide = hide;
                this.handler = handler;
            }

            public bool PreFilterMessage(ref Message m)
            {
                // WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN and their non-client forms
                if (!hide || (m.Msg != 0x201 && m.Msg != 0x204 && m.Msg != 0x207 && m.Msg != 0xA1 && m.Msg != 0xA4 && m.Msg != 0xA7))
                    return false;
                for (Control c = Control.FromHandle(m.HWnd); c != null; c = c.Parent)
                {
                    // A popup is a top-level window that is not a form (under Mono, also a combo's list).
                    if (c.Handle == hwnd || c is ToolStripDropDown || (c.Parent == null && !(c is Form)))
                        return false;
                }
                return !handler(Control.FromHandle(hwnd), new HookEventArgs());
            }
        }
    }
}
