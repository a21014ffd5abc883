/*
 * Connects managed handlers to a browser's DWebBrowserEvents2 connection point. The provider finds
 * the connection point in its constructor and creates one shared sink helper lazily. It advises
 * the sink when the first handler of either event is added, and unadvises it when neither event
 * has handlers left or when the provider is disposed or finalized. The sink forwards
 * StatusTextChange and PropertyChange to its delegate fields, and its other event methods throw
 * NotImplementedException. All state changes happen under lock(this).
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SHDocVW
{
	#region sink helper class for IDWebBrowserEvents2

	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType	(TypeLibTypeFlags.FHidden)]	
	internal sealed class DWebBrowserEvents2_SinkHelper : SHDocVW.DWebBrowserEvents2
	{	
		/// <summary>
		/// Multicast delegates filled by the provider's add and remove accessors; a null field
		/// means the event has no subscriber and the call is ignored.
		/// </summary>
		public DWebBrowserEvents2StatusTextChangeEventHandler m_StatusTextChangeDelegate;
		public DWebBrowserEvents2PropertyChangeEventHandler m_PropertyChangeDelegate;

		internal DWebBrowserEvents2_SinkHelper()
		{
		}

		public void ProgressChange(int progress, int progressMax)
		{
			throw new System.NotImplementedException();
		}

		public void CommandStateChange(long command, bool enable)
		{
			throw new System.NotImplementedException();
		}

		public void DownloadBegin()
		{
			throw new System.NotImplementedException();
		}

		public void DownloadComplete()
		{
			throw new System.NotImplementedException();
		}

		public void TitleChange(string text)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Called through the connection point while advised; the property name is passed on
		/// unchanged.
		/// </summary>
		public void PropertyChange(string szProperty)
		{	
			if (m_PropertyChangeDelegate != null)
			{
				m_PropertyChangeDelegate(szProperty);
			}
		}

		public void BeforeNavigate2(object pDisp, ref object URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
		{
			throw new System.NotImplementedException();
		}

		public void NewWindow2(ref object pDisp, ref bool cancel)
		{
			throw new System.NotImplementedException();
		}

		public void NavigateComplete2(object pDisp, ref object URL)
		{
			throw new System.NotImplementedException();
		}

		public void DocumentComplete(object pDisp, ref object URL)
		{
			throw new System.NotImplementedException();
		}

		public void OnQuit()
		{
			throw new System.NotImplementedException();
		}

		public void OnVisible(bool visible)
		{
			throw new System.NotImplementedException();
		}

		public void OnToolBar(bool toolBar)
		{
			throw new System.NotImplementedException();
		}

		public void OnMenuBar(bool menuBar)
		{
			throw new System.NotImplementedException();
		}

		public void OnStatusBar(bool statusBar)
		{
			throw new System.NotImplementedException();
		}

		public void OnFullScreen(bool fullScreen)
		{
			throw new System.NotImplementedException();
		}

		public void OnTheaterMode(bool theaterMode)
		{
			throw new System.NotImplementedException();
		}

		public void WindowSetResizable(bool resizable)
		{
			throw new System.NotImplementedException();
		}

		public void WindowSetLeft(int left)
		{
			throw new System.NotImplementedException();
		}

		public void WindowSetTop(int top)
		{
			throw new System.NotImplementedException();
		}

		public void WindowSetWidth(int width)
		{
			throw new System.NotImplementedException();
		}

		public void WindowSetHeight(int height)
		{
			throw new System.NotImplementedException();
		}

		public void WindowClosing(bool isChildWindow, ref bool cancel)
		{
			throw new System.NotImplementedException();
		}

		public void ClientToHostWindow(ref long cx, ref long cy)
		{
			throw new System.NotImplementedException();
		}

		public void SetSecureLockIcon(int secureLockIcon)
		{
			throw new System.NotImplementedException();
		}

		public void FileDownload(ref bool cancel)
		{
			throw new System.NotImplementedException();
		}

		public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
		{
			throw new System.NotImplementedException();
		}

		public void PrintTemplateInstantiation(object pDisp)
		{
			throw new System.NotImplementedException();
		}

		public void PrintTemplateTeardown(object pDisp)
		{
			throw new System.NotImplementedException();
		}

		public void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone)
		{
			throw new System.NotImplementedException();
		}

		public void PrivacyImpactedStateChange(bool bImpacted)
		{
			throw new System.NotImplementedException();
		}

		public void StatusTextChange(string text)
		{	
			if (m_StatusTextChangeDelegate != null)
			{
				m_StatusTextChangeDelegate(text);
			}
		}

		/// <summary>
		/// Connection cookie returned by Advise, kept on the sink so Unadvise can name this
		/// connection.
		/// </summary>
		public int Cookie;
	}
	#endregion

	#region connection point container helper class
	[ClassInterface(ClassInterfaceType.None)]
	internal sealed class DWebBrowserEvents2_EventProvider : DWebBrowserEvents2_Event, IDisposable
	{
		/// <summary>
		/// Private members
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		/// <summary>
		/// One sink serves both events, so it is advised at most once at a time, and m_NeedsAdvise
		/// records whether it is currently advised.
		/// </summary>
		private DWebBrowserEvents2_SinkHelper m_SinkHelper;
		private bool m_NeedsAdvise = true;
		public DWebBrowserEvents2_EventProvider(object pointContainer)
		{                   
			lock (this)
			{                
				if (m_ConnectionPoint == null) 
				{                       
					// The connection point is looked up by the GUID of the managed
					// DWebBrowserEvents2 interface. pointContainer must implement
					// IConnectionPointContainer, or the as-cast yields null and the call throws.
					Guid iid_dwebbrowserevents2				= typeof(SHDocVW.DWebBrowserEvents2).GUID;
					System.Runtime.InteropServices.ComTypes.IConnectionPointContainer CPC		= pointContainer as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
					CPC.FindConnectionPoint(ref iid_dwebbrowserevents2, out m_ConnectionPoint);                   
				}
			}
		}

		/// <summary>
		/// Events available for binding
		/// </summary>
		public event SHDocVW.DWebBrowserEvents2StatusTextChangeEventHandler StatusTextChange 
		{           
			add
			{
				lock (this)
				{                   
					if (m_SinkHelper == null) 
					{                           
						m_SinkHelper = new DWebBrowserEvents2_SinkHelper();                       
					}
					// The handler is attached before Advise, so events arriving right after
					// advising already find it.
					m_SinkHelper.m_StatusTextChangeDelegate += value;

					// Example: adding a StatusTextChange handler and then a PropertyChange handler
					// advises only once, with one cookie.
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
						// Removal is skipped when the delegate is already null; removing a handler
						// that was never added leaves the delegate unchanged.
						if (m_SinkHelper.m_StatusTextChangeDelegate != null)
						{
							m_SinkHelper.m_StatusTextChangeDelegate -= value;

							if (m_SinkHelper.m_StatusTextChangeDelegate == null && m_SinkHelper.m_PropertyChangeDelegate == null)
							{
								// The shared sink is unadvised only once neither event has
								// any handlers left.
								m_ConnectionPoint.Unadvise(m_SinkHelper.Cookie);
								// After unadvising, the same sink helper is kept, and the next add
								// advises it again under a new cookie.
								m_NeedsAdvise = true;
							}
						}
					}
				}
			}
		}
		public event SHDocVW.DWebBrowserEvents2PropertyChangeEventHandler PropertyChange
		{          
			add
			{
				lock (this)
				{                   
					if (m_SinkHelper == null) 
					{                           
						m_SinkHelper = new DWebBrowserEvents2_SinkHelper();                       
					}
					m_SinkHelper.m_PropertyChangeDelegate += value;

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
						if (m_SinkHelper.m_PropertyChangeDelegate != null)
						{
							m_SinkHelper.m_PropertyChangeDelegate -= value;

							// Mirrors the StatusTextChange remove: the sink is unadvised only when
							// both delegates are empty.
							if (m_SinkHelper.m_PropertyChangeDelegate == null && m_SinkHelper.m_StatusTextChangeDelegate == null)
							{
								m_ConnectionPoint.Unadvise(m_SinkHelper.Cookie);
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
            // Cleanup has already released the connection, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
        // Finalizer
		~DWebBrowserEvents2_EventProvider()
		{
            Cleanup();
		}

        /// <summary>
        /// Runs from Dispose or the finalizer: it unadvises the sink only if it is still advised,
        /// then drops both references.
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
    }
    #endregion
}
