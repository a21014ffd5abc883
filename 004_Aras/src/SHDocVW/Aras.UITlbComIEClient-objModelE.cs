/*
 * Same connection-point pattern for the shell windows collection. The provider looks up the
 * IDShellWindowsEvents connection point and lazily creates one shared sink. It advises the sink on
 * the first WindowRegistered or WindowRevoked handler, and unadvises it once neither event has
 * handlers or on dispose or finalization. The sink forwards both notifications, with their cookie
 * argument, to its delegate fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SHDocVW
{
	#region ShellWindowsEvents sink helper class for IShellWindowsEvents

	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType	(TypeLibTypeFlags.FHidden)]	
	internal sealed class DShellWindowsEvents_SinkHelper : SHDocVW.IDShellWindowsEvents
	{	
		/// <summary>
		/// A null field means no subscriber; the sink then ignores the notification.
		/// </summary>
		public DShellWindowsEventsWindowRegisteredEventHandler m_WindowRegisteredDelegate;
		public DShellWindowsEventsWindowRevokedEventHandler m_WindowRevokedDelegate;

		internal DShellWindowsEvents_SinkHelper()
		{
		}

		public void WindowRegistered(int lCookie)
		{	
			if (m_WindowRegisteredDelegate != null)
			{
				m_WindowRegisteredDelegate(lCookie);
			}
		}

		public void WindowRevoked(int lCookie)
		{	
			if (m_WindowRevokedDelegate != null)
			{
				m_WindowRevokedDelegate(lCookie);
			}
		}

		/// <summary>
		/// Cookie from Advise; Unadvise needs it to end this connection.
		/// </summary>
		public int Cookie;
	}

	#endregion
	#region ShellWindowsEvents connection point container helper class

	[ClassInterface(ClassInterfaceType.None)]
	internal sealed class DShellWindowsEvents_EventProvider : DShellWindowsEvents_Event, IDisposable
	{
		/// <summary>
		/// Private members
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		private DShellWindowsEvents_SinkHelper m_SinkHelper;
		/// <summary>
		/// True while the sink is not advised. The add accessors advise only when it is true and
		/// then clear it, and both remove and Cleanup set it back.
		/// </summary>
		private bool m_NeedsAdvise = true;
		public DShellWindowsEvents_EventProvider(object pointContainer)
		{                   
			lock (this)
			{                
				if (m_ConnectionPoint == null) 
				{                       
					Guid iid_ishellwindowsevents			= typeof(IDShellWindowsEvents).GUID;
					// pointContainer must implement IConnectionPointContainer; otherwise the
					// as-cast gives null and the lookup throws.
					System.Runtime.InteropServices.ComTypes.IConnectionPointContainer CPC	= pointContainer as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
					CPC.FindConnectionPoint(ref iid_ishellwindowsevents, out m_ConnectionPoint);                   
				}
			}
		}

		/// <summary>
		/// Events available for binding
		/// </summary>
		public event DShellWindowsEventsWindowRegisteredEventHandler WindowRegistered
		{           
			add
			{
				lock (this)
				{                   
					if (m_SinkHelper == null) 
					{                           
						m_SinkHelper = new DShellWindowsEvents_SinkHelper();                       
					}
					// The handler is attached before Advise, so no early notification is missed.
					m_SinkHelper.m_WindowRegisteredDelegate += value;

					if (m_NeedsAdvise)
					{
						m_ConnectionPoint.Advise(m_SinkHelper, out m_SinkHelper.Cookie);
						m_NeedsAdvise = false;
					}
				}
			}
			remove
			{
				lock (this)
				{                   
					if (m_SinkHelper != null)
					{
						// A remove on an empty delegate does nothing, and the shared sink stays
						// advised while the other event still has handlers.
						if (m_SinkHelper.m_WindowRegisteredDelegate != null)
						{
							m_SinkHelper.m_WindowRegisteredDelegate -= value;

							if (m_SinkHelper.m_WindowRegisteredDelegate == null && m_SinkHelper.m_WindowRevokedDelegate == null)
							{
								// Unadvises once neither event has any handlers.
								m_ConnectionPoint.Unadvise(m_SinkHelper.Cookie);
								m_NeedsAdvise = true;
							}
						}
					}
				}
			}
		}
		public event DShellWindowsEventsWindowRevokedEventHandler WindowRevoked
		{          
			add
			{
				lock (this)
				{                   
					if (m_SinkHelper == null) 
					{                           
						m_SinkHelper = new DShellWindowsEvents_SinkHelper();                       
					}
					m_SinkHelper.m_WindowRevokedDelegate += value;

					if (m_NeedsAdvise)
					{
						m_ConnectionPoint.Advise(m_SinkHelper, out m_SinkHelper.Cookie);
						m_NeedsAdvise = false;
					}
				}
			}
			remove
			{
				lock (this)
				{                   
					if (m_SinkHelper != null)
					{
						if (m_SinkHelper.m_WindowRevokedDelegate != null)
						{
							m_SinkHelper.m_WindowRevokedDelegate -= value;

							if (m_SinkHelper.m_WindowRevokedDelegate == null && m_SinkHelper.m_WindowRegisteredDelegate == null)
							{
								m_ConnectionPoint.Unadvise(m_SinkHelper.Cookie);
								// The sink helper object is kept, so a later add advises it again
								// with a fresh cookie.
								m_NeedsAdvise = true;
							}
						}
					}
				}
			}
		}
        #region IDisposable Members

        public void Dispose()
        {
            Cleanup();
            // The connection is already released, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
        // Finalizer
		~DShellWindowsEvents_EventProvider()
		{
            Cleanup();
		}

        /// <summary>
        /// The lock keeps Cleanup from overlapping an add or remove on another thread; an advised
        /// sink is unadvised before both references are dropped.
        /// </summary>
        private void Cleanup()
        {
            lock (this)
            {
                if (!m_NeedsAdvise)
                {
                    m_ConnectionPoint.Unadvise(m_SinkHelper.Cookie);
                    m_NeedsAdvise = true;
                }
                m_SinkHelper = null;
                m_ConnectionPoint = null;
            }
        }
    };
	#endregion
}
