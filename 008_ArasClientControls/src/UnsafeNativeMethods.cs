/*
 * Declares Win32 imports together with the enums for their arguments. These cover IMM32 calls that
 * get, query and release an input method context and set its open state and composition string,
 * GDI's GetDeviceCaps, and user32 calls that walk the window hierarchy and move windows. The
 * second namespace holds InvalidatingControl, an abstract base that keeps its subscribers in a
 * lock-free delegate and guards its suspension flag with SyncRoot. It holds back its notifications
 * while its container is suspended.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Aras.Client.Controls {

	// This is a list of native methods, that are listed as Unsafe since they
	// can be used to cause AVs by messing with parms, or do sneaky things 
	// depending on messages that are sent.
	internal class UnsafeNativeMethods {

	    /// <summary>
	    /// SCS_SETSTR is 0x0008 | 0x0001 = 0x0009, so a single ImmSetCompositionString call sets
	    /// both the composition string and its reading string.
	    /// </summary>
	    internal enum ImmSetCompositionStringOptions 
		{
			GCS_COMPSTR = 0x0008,
            GCS_COMPREADSTR = 0x0001,
			SCS_SETSTR = GCS_COMPREADSTR | GCS_COMPSTR,
		}

		/// <summary>
		/// A context obtained here must be given back through ImmReleaseContext with the same
		/// window handle.
		/// </summary>
		[DllImport("imm32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr ImmGetContext(HandleRef hWnd);
		
		[DllImport("imm32.dll", CharSet = CharSet.Auto)]
		internal static extern bool ImmGetOpenStatus(HandleRef hIMC);

		[DllImport("imm32.dll", CharSet = CharSet.Auto)]
		internal static extern bool ImmReleaseContext(HandleRef hWnd, HandleRef hIMC);


		[DllImport("imm32.dll", CharSet = CharSet.Auto)]
		internal static extern bool ImmSetCompositionString(HandleRef hIMC, ImmSetCompositionStringOptions dwIndex, 
            [MarshalAs(UnmanagedType.LPWStr)]string lpComp, int dwCompLen, 
            [MarshalAs(UnmanagedType.LPWStr)]string lpRead, int dwReadLen);

		[DllImport("imm32.dll", CharSet = CharSet.Auto)]
		internal static extern bool ImmSetOpenStatus(HandleRef hIMC, bool open);
		
		/// <summary>
		/// Index 2 asks GetDeviceCaps for the device type, which comes back as one of the
		/// DeviceTechnology values.
		/// </summary>
		internal enum DeviceCapsItems {
			TECHNOLOGY = 2
		}

		// http://msdn2.microsoft.com/en-US/library/aa932270.aspx
		internal enum DeviceTechnology {
			DT_PLOTTER   = 0,   /* Vector plotter                   */
			DT_RASDISPLAY = 1,	/* Raster display                   */
			DT_RASPRINTER = 2,	/* Raster printer                   */
			DT_RASCAMERA  = 3,	/* Raster camera                    */
			DT_CHARSTREAM = 4,	/* Character-stream, PLP            */
			DT_METAFILE	  = 5,	/* Metafile, VDM                    */
			DT_DISPFILE   = 6,	/* Display-file                     */
		}

        [DllImport("user32.dll", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr GetParent(IntPtr hWnd);



		[DllImport("gdi32.dll")]
		internal static extern int GetDeviceCaps(IntPtr hdc, DeviceCapsItems index);



		[ DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
		internal static extern IntPtr GetAncestor(IntPtr hwnd, GAFlags gaFlags); 

		/// <summary>
		/// GA_PARENT stops at the direct parent, GA_ROOT walks the parent chain to the top-level
		/// window, and GA_ROOTOWNER also follows owners.
		/// </summary>
		internal enum GAFlags {
			GA_PARENT = 1,
			GA_ROOT   = 2,
			GA_ROOTOWNER = 3
		}



		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
		internal static extern IntPtr GetWindow(IntPtr hWnd, GWCommand gwCmd);

		internal enum GWCommand {
			GW_HWNDFIRST = 0,
			GW_HWNDLAST = 1,
			GW_HWNDNEXT = 2,
			GW_HWNDPREV = 3,
			GW_OWNER = 4,
			GW_CHILD = 5,
			GW_ENABLEDPOPUP = 6
		}



		[DllImport("user32.dll", SetLastError=true, ExactSpelling=true, CharSet = CharSet.Auto)]
		internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SwpFlags swpFlags); 

		/// <summary>
		/// Values combine bitwise; for example SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER = 0x0007
		/// leaves size, position and Z order unchanged.
		/// </summary>
		[Flags]
		internal enum SwpFlags {
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOZORDER = 0x0004,
			SWP_NOREDRAW = 0x0008,
			SWP_NOACTIVATE = 0x0010,
			SWP_FRAMECHANGED = 0x0020, /* The frame changed: send WM_NCCALCSIZE */
			SWP_SHOWWINDOW = 0x0040,
			SWP_HIDEWINDOW = 0x0080,
			SWP_NOCOPYBITS = 0x0100,
			SWP_NOOWNERZORDER = 0x0200, /* Don't do owner Z ordering */
			SWP_NOSENDCHANGING = 0x0400, /* Don't send WM_WINDOWPOSCHANGING */
			/// <summary>
			/// These aliases share the bits of the flags they name, so SWP_DRAWFRAME equals
			/// SWP_FRAMECHANGED at 0x0020.
			/// </summary>
			SWP_DRAWFRAME = SWP_FRAMECHANGED,
			SWP_NOREPOSITION = SWP_NOOWNERZORDER,
			SWP_DEFERERASE = 0x2000,
			SWP_ASYNCWINDOWPOS = 0x4000
		}

	}
}

namespace Aras.Client.Controls {
    using System.Windows.Forms;

    [ComVisible(false)]
	public abstract class InvalidatingControl : IInvalidatingControl {
		
		// Infrastructure
		bool suspended;
		object syncroot = new object();
		IInvalidatingControl container;
		internal object SyncRoot {get { return syncroot; }}
		
        internal delegate bool InvalidateHandler(object sender, EventArgs e);

		/// <summary>
		/// Backing delegate for OnInvalidate; each add or remove replaces it as a whole and never
		/// changes it in place.
		/// </summary>
		InvalidateHandler l;
		event InvalidateHandler OnInvalidate {
			add {
				InvalidateHandler prevHandler, newHandler, currentHandler;
				prevHandler = l;
				// Compare-and-swap loop: the combined delegate is stored only if l still holds the
				// one it was built from; otherwise the loop retries with the newer value, so
				// concurrent subscriptions are not lost.
				do {
					currentHandler = prevHandler;
					newHandler = (InvalidateHandler)System.Delegate.Combine(currentHandler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref l, newHandler, currentHandler);
				} while (!object.ReferenceEquals(prevHandler, currentHandler));
			}
			remove {
				InvalidateHandler prevHandler, newHandler, currentHandler;
				prevHandler = l;
				do {
					currentHandler = prevHandler;
					newHandler = (InvalidateHandler)System.Delegate.Remove(currentHandler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref l, newHandler, currentHandler);
				} while (!object.ReferenceEquals(prevHandler, currentHandler));				
			}
		}

		event InvalidateHandler IInvalidatingControl.OnInvalidate {
			add { OnInvalidate += value; }
			remove { OnInvalidate -= value; }
		}

		/// <summary>
		/// Fires only when there is no container or the container is not suspended, so suspending a
		/// container holds back notifications from controls that point to it.
		/// </summary>
		void IInvalidatingControl.Invalidate(object sender, EventArgs e) {
			if (container == null || container.IsInvalidationSuspended == false) {
				FireOnInvalidate(e);
            }
		}
		void IInvalidatingControl.SuspendInvalidation() {
			// Suspending twice throws, so suspend and resume must strictly alternate and cannot
			// nest.
			if (suspended) throw new System.Exception();
			
			lock(SyncRoot) {
				suspended = true;
			}
		}



		void IInvalidatingControl.ResumeInvalidation() {
			if (!suspended) throw new System.Exception();
			
			lock(SyncRoot) {
				suspended = false;				
			}
			
			((IInvalidatingControl)this).Invalidate(this, new System.EventArgs());
		}

		bool IInvalidatingControl.IsInvalidationSuspended {
			get { return suspended; }
		}

		IInvalidatingControl IInvalidatingControl.Container {
			get { return container; }
			set { container = value; }
		}

		/// <summary>
		/// With several handlers, the multicast call's bool result is the last handler's, and it is
		/// discarded here.
		/// </summary>
		void FireOnInvalidate(System.EventArgs e) {
			if (l != null)
				l(this, e);
		}

		internal void Invalidate(object sender, EventArgs e) { ((IInvalidatingControl)this).Invalidate(sender, e); }
		internal void SuspendInvalidation() { ((IInvalidatingControl)this).SuspendInvalidation(); }
		internal void ResumeInvalidation() { ((IInvalidatingControl)this).ResumeInvalidation(); }

		/// <summary>
		/// By default every child invalidation is accepted by returning true; subclasses may
		/// override to decide otherwise.
		/// </summary>
		internal virtual bool OnChildInvalidated(object sender, EventArgs e) {
            return true;
        }

        internal InvalidationArrayList<InvalidatingControl> contents;

	}

}
