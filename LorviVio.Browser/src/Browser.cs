/*
 * Hosts an ActiveX web browser control inside the host's panel and handles navigation, the state
 * of the history buttons, and document-load notification. Browser creates and docks the control,
 * then on each completed document registers itself as that document's UI handler, so its handler
 * methods filter key strokes and context menus. Subclasses supply page-specific behavior through
 * HandleDocumentComplete and ShowControlContextMenu. SimpleBrowser navigates to its default URL as
 * soon as it is constructed. HtmlEventProxy attaches itself to an HTML element as an event sink
 * and forwards default-member invocations to a .NET EventHandler until it is detached.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Web;
using System.Drawing;
using System.Runtime.InteropServices;
using mshtml;

namespace LorviVio.Browser
{
	/// <summary>
	/// Carries the browser control and the URL then displayed to DocumentComplete subscribers; the
	/// URL is displayedUrl, not necessarily the raw LocationURL.
	/// </summary>
	public class DocumentCompleteEventArgs : EventArgs
	{
		private AxSHDocVw.AxWebBrowser browser;
		private string url;

		public AxSHDocVw.AxWebBrowser Browser { get { return browser; } }
		public string Url { get { return url; } }

		public DocumentCompleteEventArgs(AxSHDocVw.AxWebBrowser browserControl, string currentUrl)
		{
			browser = browserControl;
			url = currentUrl;
		}
	}
	// abstract base for all browsers
	// (see http://msdn.microsoft.com/library/default.asp?url=/workshop/browser/ext/tutorials/viewer.asp)
	[ComVisible(false)]
	public abstract class Browser : MsHtmHstInterop.IDocHostUIHandler, IDisposable
	{
		[DllImport("User32.dll")]
		public static extern short GetAsyncKeyState( int vKey );

		/// <summary>
		/// Takes the text between the last '/' or '\' and any '#', then URL-decodes it; for
		/// "docs/help/intro%20page.htm#top" the separator is 10, the '#' is at 26, giving
		/// "intro%20page.htm" and then "intro page.htm". A null url throws.
		/// </summary>
		public static string GetFilenameFromUrl(string url)
		{
			int separator = url.Split('#')[0].LastIndexOfAny(new char[] { '/', '\\' }) + 1;
			string tempUrl;
			if (url.Contains("#"))
				tempUrl = url.Substring(separator, url.IndexOf("#") - separator);
			else
				tempUrl = url.Substring(separator);
			return HttpUtility.UrlDecode(tempUrl);

		}

		/// <summary>
		/// Used as HRESULTs in thrown COMExceptions so that MSHTML learns whether the host handled
		/// a call: S_OK means handled, S_FALSE means the browser carries on with its default.
		/// </summary>
		protected const int S_FALSE = 1;
		protected const int S_OK = 0;

		/// <summary>
		/// The first two are matched against CommandStateChange's command id; CONTEXT_MENU_CONTROL
		/// is matched against ShowContextMenu's dwID.
		/// </summary>
		private const int CSC_NAVIGATEFORWARD = 1;
		private const int CSC_NAVIGATEBACK = 2;
		private const uint CONTEXT_MENU_CONTROL = 2;

		/// <summary>
		/// Raised with whether forward or back navigation is currently possible, from
		/// CommandStateChange or with false when GoForward or GoBack fails.
		/// </summary>
		public delegate void HistoryStateEventHandler(bool enabled);
		public event HistoryStateEventHandler SetBrowseForward;
		public event HistoryStateEventHandler SetBrowseBack;

		// defines a document complete event handler
		public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);

		// fires when the document is complete
		public event DocumentCompleteEventHandler DocumentComplete;

		/// <summary>
		/// OnDocumentComplete ignores events until DateTime.Now passes this time; after each
		/// handled event it moves 500 ms ahead.
		/// </summary>
		private DateTime expiration;

		protected AxSHDocVw.AxWebBrowser browser;

		protected string defaultUrl;
		/// <summary>
		/// displayedUrl is never set to a mailto: URL; abvUrl holds its text after the last '/'.
		/// </summary>
		protected string displayedUrl;
		protected string abvUrl;

		protected IHostGUI host;

		public IHostGUI Host { get { return host; } }
		public string Url { get { return displayedUrl; } }
		public string AbbreviatedUrl { get { return abvUrl; } }

		public string DefaultUrl
		{
			set { defaultUrl = value; }
		}

		public IHTMLDocument2 Dom
		{
			get { return (IHTMLDocument2)browser.Document; }
		}
		
		/// <summary>
		/// The host must be non-null with a TopForm and Panel; the control is configured between
		/// BeginInit and EndInit, fills the panel, and has no document until something navigates.
		/// </summary>
		public Browser(IHostGUI hostGUI, string defaultUrlToDisplay)
		{
			host = hostGUI;
			defaultUrl = defaultUrlToDisplay;

			// AxWebBrowser specifics.
			// Please see http://office.microsoft.com/en-us/assistance/HA012296301033.aspx
			// for more information about these properties and methods.
			browser = new AxSHDocVw.AxWebBrowser();
			browser.BeginInit();
			browser.ContainingControl = host.TopForm;
			browser.Enabled = true;
			browser.Dock = DockStyle.Fill;
			browser.Location = new System.Drawing.Point(0, 0);
			browser.Size = host.Panel.Size;
			browser.TabIndex = 0;
			browser.Parent = host.Panel;
			host.Panel.Controls.Add(browser);
			browser.BringToFront();
			browser.EndInit();
			browser.RegisterAsDropTarget = false;
			browser.DocumentComplete += OnDocumentComplete;
			browser.CommandStateChange += OnCommandStateChange;

			// Set one second in the past so the very first DocumentComplete event passes the
			// expiration check.
			expiration = DateTime.Now.AddMilliseconds(-1000);
		}
		public virtual void Navigate(string url)
		{
			Navigate(url, false);
		}

		// invoked to display a URL or file
		public virtual void Navigate(string url, bool refresh)
		{
			// A null url falls back to defaultUrl, which may itself be null.
			if (url == null)
				url = defaultUrl;

			object noHistory = 14;
			object missing = "";

			host.CursorState = Cursor.Wait;
			try
			{
				// The same URL is not reloaded unless refresh is true, which is what Refresh
				// passes.
				if (url != displayedUrl || refresh)
				{
					// The form is enabled for the duration of the Navigate call and its previous
					// enabled state is restored afterward.
					bool wasEnabled = host.TopForm.Enabled;
					host.TopForm.Enabled = true;
					browser.Navigate(url, ref noHistory, ref missing, ref missing, ref missing);
					host.TopForm.Enabled = wasEnabled;
					// A mailto: navigation leaves displayedUrl, and so Url and AbbreviatedUrl, on
					// the page already shown.
					if (url.IndexOf("mailto:") == -1)
						displayedUrl = url;
				}
			}
			catch (Exception e)
			{
				// After reporting the failure it retries with defaultUrl; if that also throws, the
				// exception is swallowed and displayedUrl keeps its old value.
				MessageBox.Show(host.TopForm, "Could not navigate to '" + url + "'\r\n\r\n" + e.Message, "Browser Error");

				try
				{
					browser.Navigate(defaultUrl, ref noHistory, ref missing, ref missing, ref missing);
					displayedUrl = defaultUrl;
				}
				catch (Exception) { }
			}
            finally
            {
                // Keeps the text after the last '/', for example "help/intro.htm" becomes
                // "intro.htm". With no '/', LastIndexOf gives -1 and the whole URL is kept. With no
                // URL shown yet there is none.
                if (displayedUrl != null)
                    abvUrl = displayedUrl.Substring(displayedUrl.LastIndexOf("/") + 1);

                // Runs on success and failure alike, so the wait cursor is always cleared.
                host.CursorState = Cursor.Ready;
            }
		}

		// navigate forward
		public void Forward()
		{
			// Does nothing while the default URL is shown. A COMException from GoForward, thrown
			// when there is no forward history, disables the forward button through
			// SetBrowseForward(false).
			if (displayedUrl != defaultUrl)
			{
				try
				{
					host.CursorState = Cursor.Wait;
					browser.GoForward();
				}
				catch (COMException)
				{
					if (SetBrowseForward != null)
						SetBrowseForward(false);
				}
				finally
				{
					host.CursorState = Cursor.Ready;
				}
			}
		}

		// navigate back
		public void Back()
		{
			// Mirrors Forward: a COMException from GoBack disables the back button through
			// SetBrowseBack(false).
			if (displayedUrl != defaultUrl)
			{
				try
				{
					host.CursorState = Cursor.Wait;
					browser.GoBack();
				}
				catch (COMException)
				{
					if (SetBrowseBack != null)
						SetBrowseBack(false);
				}
				finally
				{
					host.CursorState = Cursor.Ready;
				}
			}
		}

		// forces the browser to refresh - ignore browser cache.
		public void Refresh()
		{
			try
			{
				host.CursorState = Cursor.Wait;
				// Passes refresh as true so that Navigate's same-URL check does not skip the
				// reload; Navigate clears the cursor in its own finally before this one runs.
				this.Navigate(browser.LocationURL, true);
			}
			finally
			{
				host.CursorState = Cursor.Ready;
			}
		}

		// invoked when a document is completely loaded
		private void OnDocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			// Starts as an empty string so the error message can be built even if reading
			// LocationURL fails. Events arriving within 500 ms of the last handled one are dropped
			// entirely.
			string newUrl = "";

			// this is a workaround for a CTRL+Click bug
			// http://support.microsoft.com/?scid=kb%3Ben-us%3B929916&x=16&y=13
			if (DateTime.Now > expiration)
			{
				try
				{
					if (browser.Document != null)
					{
						MsHtmHstInterop.ICustomDoc customDoc = browser.Document as MsHtmHstInterop.ICustomDoc;

						// Each loaded document needs the handler registered again; without it
						// TranslateAccelerator and ShowContextMenu are never called for that page.
						if (customDoc != null)
							customDoc.SetUIHandler(this);

						newUrl = browser.LocationURL;

						if (newUrl.IndexOf("mailto:") == -1)
							displayedUrl = newUrl;

						host.CursorState = Cursor.Wait;

						// The subclass hook runs before external DocumentComplete subscribers, and
						// those subscribers receive displayedUrl.
						HandleDocumentComplete(newUrl);
						if (DocumentComplete != null)
							DocumentComplete(this, new DocumentCompleteEventArgs(browser, displayedUrl));
					}
				}
				catch(Exception err) 
				{
					// Load errors go to the host and are not rethrown.
					host.ShowError("An error occured loading '" + newUrl + "'", err);
				}
				finally
				{
					// Set in finally, so a failed load also opens the 500 ms window in which later
					// events are ignored.
					expiration = DateTime.Now.AddMilliseconds(500);
					if (displayedUrl != null)
						abvUrl = displayedUrl.Substring(displayedUrl.LastIndexOf("/")+1);
					host.CursorState = Cursor.Ready;
				}
				
			}
		}

		// invoked to change the browse forward/back menu state when needed
		private void OnCommandStateChange(object sender, AxSHDocVw.DWebBrowserEvents2_CommandStateChangeEvent e)
		{
			// Other command ids are ignored.
			if (e.command == CSC_NAVIGATEFORWARD) // forward 
			{
				if (SetBrowseForward != null)
					SetBrowseForward(e.enable);
			}
			else if (e.command == CSC_NAVIGATEBACK) // back
			{
				if (SetBrowseBack != null)
					SetBrowseBack(e.enable);
			}
		}

		#region teardown
        // tears down the AxWebBrowser
        public virtual void Dispose()
        {
            // The host panel must still exist; the control is unusable after this, and the
            // DocumentComplete and CommandStateChange handlers are not removed.
            host.Panel.Controls.Remove(browser);
            this.browser.Dispose();
        }
        #endregion

        #region ------ IDocHostUIHandler members -----
        public virtual void EnableModeless(int fEnable) { }

        public virtual void GetOptionKeyPath(out string pchKey, uint dw)
        {
            pchKey = null;
        }

        public virtual void TranslateAccelerator(ref MsHtmHstInterop.tagMSG lpMsg, ref Guid pGuidCmdGroup, uint nCmdID)
        {
            // Starts as S_FALSE, so the browser processes the key. The method always ends by
            // throwing a COMException whose code is the HRESULT that interop reports to MSHTML.
            int hr = S_FALSE;

            // filter key strokes
            if (lpMsg.message == 256)
            {
                // Only the low byte of wParam is kept before it is read as a Keys value.
                lpMsg.wParam &= 0x000000FF;

                switch ((Keys)lpMsg.wParam)
                {
                    case Keys.A:
                    case Keys.N:
                    case Keys.O:
                    case Keys.P:
                    case Keys.S:
                        // GetAsyncKeyState returns a negative value while the key is down, so
                        // the listed letters are blocked only together with Ctrl.
                        if (GetAsyncKeyState((int)Keys.ControlKey) < 0)
                            hr = S_OK; // ctrl+A, ctrl + n, ctrl+o, ctrl+p, ctrl+s
                        // Any other key keeps hr at S_FALSE and passes through to the browser.
                        break;
                }
            }

            // THROW
            throw new COMException("", hr);
        }

        /// <summary>
        /// Returns no replacement data object.
        /// </summary>
        public virtual void FilterDataObject(MsHtmHstInterop.IDataObject pDO, out MsHtmHstInterop.IDataObject ppDORet)
        {
            ppDORet = null;
        }

        public virtual void OnFrameWindowActivate(int fActivate) { }

        // update user interface
        public virtual void UpdateUI() { }

        /// <summary>
        /// Converts the screen point to TopForm client coordinates. Control menus go to the
        /// subclass, and the final S_OK throw suppresses the browser's own menu, unless
        /// ShowControlContextMenu throws first, as SimpleBrowser does with S_FALSE.
        /// </summary>
        public void ShowContextMenu(uint dwID, ref MsHtmHstInterop.tagPOINT ppt, object pcmdtReserved, object pdispReserved)
        {
            Point p = new Point(ppt.x, ppt.y);
            p = host.TopForm.PointToClient(p);

            // is a control context menu being shown?
            if (dwID == CONTEXT_MENU_CONTROL)
                ShowControlContextMenu(p);

            // THROW
            throw new COMException("", S_OK);
        }

        // abstract - define page specific behaviors
        protected abstract void ShowControlContextMenu(Point p);

        // abstract - defines page specific behaviors when a document has loaded
        protected abstract void HandleDocumentComplete(string url);


        public virtual void TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut) { }

        // just return native ie behavior
        public virtual void ShowUI(uint dwID, MsHtmHstInterop.IOleInPlaceActiveObject pActiveObject, MsHtmHstInterop.IOleCommandTarget pCommandTarget, MsHtmHstInterop.IOleInPlaceFrame pFrame, MsHtmHstInterop.IOleInPlaceUIWindow pDoc) { }

        /// <summary>
        /// A null dispatch leaves the page with no external object from this host.
        /// </summary>
        public virtual void GetExternal(out object ppDispatch)
        {
            ppDispatch = null;
        }

        public virtual void ResizeBorder(ref MsHtmHstInterop.tagRECT prcBorder, MsHtmHstInterop.IOleInPlaceUIWindow pUIWindow, int fRameWindow) { }

        /// <summary>
        /// A null target means no replacement drop target is supplied.
        /// </summary>
        public virtual void GetDropTarget(MsHtmHstInterop.IDropTarget pDropTarget, out MsHtmHstInterop.IDropTarget ppDropTarget)
        {
            ppDropTarget = null;
        }

        public virtual void GetHostInfo(ref MsHtmHstInterop._DOCHOSTUIINFO pInfo)
        {
            pInfo.dwFlags = 0; // no flags set = show native ie dialogs
            pInfo.dwDoubleClick = 0; // default double-click behavior
        }

        public virtual void HideUI() { }

        public virtual void OnDocWindowActivate(int fActivate) { }
        #endregion


	}

    public class HtmlEventProxy : IReflect, IDisposable
    {
        string eventName;
        IHTMLElement element;
        EventHandler eventHandler;

        public IHTMLElement Element
        {
            get { return element; }
        }

        /// <summary>
        /// Attaches to the element immediately, passing itself as the dispatch sink; the element
        /// must also implement IHTMLElement2.
        /// </summary>
        public HtmlEventProxy(string eventName, IHTMLElement element, EventHandler eventHandler)
        {
            this.eventName = eventName;
            this.element = element;
            this.eventHandler = eventHandler;

            ((IHTMLElement2)this.element).attachEvent(eventName, this);
        }

        public void Detach()
        {
            // The lock and null check make Detach repeatable: later calls and Dispose do nothing
            // more.
            lock (this)
            {
                if (element != null)
                {
                    ((IHTMLElement2)element).detachEvent(eventName, this);
                    // After this, Element returns null, and any later invocation passes null as
                    // the sender.
                    element = null;
                }
            }
        }

        // IReflect implementation routes all calls to our EventProxy's type
        // but for DISPID == 0, in which case we fire the event on our host.
        #region IReflect Members

        FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
        {
            // These reflection members describe HtmlEventProxy's own type; only InvokeMember does
            // anything event-specific.
            return typeof(HtmlEventProxy).GetField(name, bindingAttr);
        }

        FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetFields(bindingAttr);
        }

        MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetMember(name, bindingAttr);
        }

        MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetMembers(bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetMethod(name, bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return typeof(HtmlEventProxy).GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetMethods(bindingAttr);
        }

        PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetProperties(bindingAttr);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
        {
            return typeof(HtmlEventProxy).GetProperty(name, bindingAttr);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return typeof(HtmlEventProxy).GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        /// <summary>
        /// Calls to names other than "[DISPID=0]" are ignored, and every call returns null.
        /// </summary>
        object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
        {
            // if the event fired from our host, tell ourselves.
            if (name == "[DISPID=0]" && eventHandler != null)
            {
                eventHandler(element, EventArgs.Empty);
            }

            return null;
        }

        Type IReflect.UnderlyingSystemType
        {
            get { return typeof(HtmlEventProxy).UnderlyingSystemType; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Detach();
        }

        #endregion
    }

	// Basic browser behaviors - very similar to those found in IE.
	[ComVisible(false)]
	public class SimpleBrowser : Browser
	{
		/// <summary>
		/// The page is loaded as part of construction, once the base constructor has built the
		/// control.
		/// </summary>
		public SimpleBrowser(IHostGUI hostGUI, string defaultUrlToDisplay) : base(hostGUI, defaultUrlToDisplay) 
		{
			Navigate(defaultUrlToDisplay);
		}

        protected override void HandleDocumentComplete(string url) { }

        /// <summary>
        /// Throwing S_FALSE escapes ShowContextMenu before its S_OK throw, so control context menus
        /// fall back to the browser's native menu.
        /// </summary>
        protected override void ShowControlContextMenu(Point p)
        {
            // THROW
            throw new COMException("", S_FALSE);
        }
	}
}
