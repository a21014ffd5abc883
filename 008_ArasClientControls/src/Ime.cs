/*
 * Clears a window's IME composition through imm32. The first time imm32 or one of its functions
 * cannot be found, this is remembered, and every later call returns at once.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>Input method calls; nothing happens where imm32 is missing.</summary>
    internal static class Ime
    {
        private static bool missing;

        /// <summary>Discards the window's pending IME composition.</summary>
        internal static void EmptyComposition(IntPtr hwnd)
        {
            if (missing)
                return;
            try
            {
                HandleRef window = new HandleRef(null, hwnd);
                IntPtr context = UnsafeNativeMethods.ImmGetContext(window);
                // A window without an input context has nothing to clear.
                if (context == IntPtr.Zero)
                    return;
                HandleRef himc = new HandleRef(null, context);
                try
                {
                    // Setting the composition string to empty with SCS_SETSTR discards what the
                    // user was composing.
                    UnsafeNativeMethods.ImmSetCompositionString(himc, UnsafeNativeMethods.ImmSetCompositionStringOptions.SCS_SETSTR, "", 0, "", 0);
                }
                finally
                {
                    // Done in finally so the context is given back even when the set call throws.
                    UnsafeNativeMethods.ImmReleaseContext(window, himc);
                }
            }
            catch (DllNotFoundException)
            {
                missing = true;
            }
            catch (EntryPointNotFoundException)
            {
                missing = true;
            }
        }
    }
}
