using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;

using AxSHDocVw;
using MsHtmHstInterop;
using mshtml;
using LorviVio.Browser;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// ContentBrowser extends the base class by catching browser events
	/// </summary>
	public class ContentBrowser : Browser.Browser
	{
		public enum ControlEvents
		{
			New, Open, Save, Print, Demo, ViewWorksheets, ViewModifiedCells
		};
		
		// define delegates
		public delegate void ControlRequestEventHandler(object sender, ControlRequestEventArgs e);
		public delegate void PageEventHandler(object sender, PageControlEventArgs e);

		// define events
		public event ControlRequestEventHandler ControlRequest;
		public event PageEventHandler Watch;

		// context menu for input fields
		// text elements and INPUT controls (of text type only)
		ContextMenu contextMenu;
		MenuItem ctxRestoreItem, ctxSepItem, ctxCutItem, ctxCopyItem, ctxPasteItem;
		// remembers the doc used for context menu
		mshtml.IHTMLDocument contextDoc;
		// cell id that the context menu is used for
		string contextCellId;
		// full cell id that the context menu is used for
		string fullCellId;
		// associated content module
		ContentModule activeModule;
		// the current shorthand url displayed
		string currentUrl;
		// used for synchronzation bewteen threads
		Object synch = new object();
		// the thread used to check when the dom has changed
		Thread urlCheckThread;
		
		public override void Dispose()
		{
			base.Dispose();

			// The thread is created in the constructor but started nowhere in this class, so
			// IsAlive guards against aborting a thread that never ran.
			if (urlCheckThread.IsAlive)
				urlCheckThread.Abort();
		}
		
		// get the content module
		public ContentModule ActiveModule
		{
			get { return activeModule; }
			set { activeModule= value; }
		}

		// provide access to the browser
		public AxWebBrowser WebBrowser
		{
			get { return browser; }
		}

		/*
		*	The constructor for the control
		*/
		public ContentBrowser(ContentModule module, IHostGUI hostGUI, string defaultUrl) :  this(hostGUI, defaultUrl)
		{
			activeModule= module;
		}

		/*
		*	The constructor for the control
		*/
		// the constructor is responsible for setting up the control
		public ContentBrowser(IHostGUI hostGUI, string defaultUrl) : base(hostGUI, defaultUrl)
		{
			// OnCheckDom runs once per start: it sleeps, compares, and exits rather than looping.
			urlCheckThread= new Thread(new ThreadStart(OnCheckDom));

			// create context menu
			ctxRestoreItem= new MenuItem("Restore to Default");
			ctxSepItem= new MenuItem("-");
			ctxCutItem= new MenuItem("Cut");
			ctxCopyItem= new MenuItem("Copy");
			ctxPasteItem= new MenuItem("Paste");
			contextMenu= new ContextMenu(new MenuItem[] {ctxRestoreItem, ctxSepItem, ctxCutItem, ctxCopyItem, ctxPasteItem});

			// context menu event handlers
			ctxRestoreItem.Click+= new EventHandler(OnCtxRestoreClick);
			ctxCutItem.Click+= new EventHandler(OnCtxCutClick);
			ctxCopyItem.Click+= new EventHandler(OnCtxCopyClick);
			ctxPasteItem.Click+= new EventHandler(OnCtxPasteClick);

			// event handlers for ControlEventInterface
			((Control) browser).LostFocus+= new EventHandler(OnLostFocus);
		}

		// print the page
		public void Print()
		{
			object o= "";
			object p= "";
			browser.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref o, ref p);
		}

		/// <summary>
		/// Exposes OnLostFocus to the main form
		/// </summary>
		public void Blur()
		{
			OnLostFocus(this, null);
		}

		/// <summary>
		/// Handles the lost focus event of the browser.
		/// Used for updating the contentmodule when input is lost.
		/// Third party controls don't support onblur so a new handler are used.
		/// </summary>
		private void OnLostFocus(object sender, System.EventArgs e)
		{
			// only if it has a context
			if (activeModule != null)
			{
				// get the dom
				IHTMLDocument2 domTemp= browser.Document as IHTMLDocument2;
				// attempt to get the active element
				if (domTemp != null)
				{
					IHTMLElement current= domTemp.activeElement;
					if (current != null)
					{
						try
						{
							// get the id and value
							string id= current.id;
							// Throws for elements that are not input elements; the empty catch
							// leaves the module untouched in that case.
							string curVal= ((IHTMLInputElement) current).value;
							// set if modified
							string value= (string) activeModule.Get(id);
							// Writing only on change keeps unedited cells from being set with
							// their own values.
							if (value != curVal)
								activeModule.Set(id, curVal);
						}
						catch (Exception) {}
					}
				}
			}
		}

		/*
		*	Navigates to the url while holding the synchronization lock
		*/
		public override void Navigate(string url)
		{
			// Shares the synch lock with the other Navigate overload so navigations from the check
			// thread and the UI thread do not overlap.
			lock(synch)
			{
				base.Navigate(url);
			}
		}

		/*
		*	Navigates to the url while holding the synchronization lock
		*/
		public override void Navigate(string url, bool refresh)
		{
			 lock(synch)
			{
				base.Navigate(url, refresh);
			}
		}

		/*
		 *	Set the IContentModule property
		 *	reload the page and fill in the data
		 */
		// Let the browser know about the new module
		protected override void HandleDocumentComplete(string url)
		{
			// set the current url shorthand
			currentUrl= Browser.Browser.GetFilenameFromUrl(url);
			// load the data into the page
			if (activeModule != null)
			{
				try
				{
					// invoke the js method to load the form
					if (url != defaultUrl)
					{ // detect if this is the default.htm page
						IHTMLDocument html= browser.Document as IHTMLDocument;
						// doesn't handle 404 status, server error, etc
						if (html != null)
						{ // doesn't handle frames (shouldn't get in this situation anyway)
							// The page script is late-bound, so its functions are reached by name
							// through reflection; a page lacking them is skipped by the inner
							// catch.
							Type type= html.Script.GetType();
							try
							{
								// SetContentModule must run before LoadForm so the form reads
								// values from the current module.
								type.InvokeMember("SetContentModule", BindingFlags.InvokeMethod, null, html.Script, new object[]{activeModule});
								type.InvokeMember("LoadForm", BindingFlags.InvokeMethod, null, html.Script, null);
							}
							catch(Exception) {}
						}
					}
				}
				catch (Exception x)
				{
					host.ShowError("Document completion error", x);
				}
			}
		}

		/// <summary>
		/// Checks the current dom to catch a discrepancy caused by window.open()
		/// </summary>
		void OnCheckDom()
		{
			// The delay gives a page opened with window.open() time to replace the DOM before the
			// URL is compared.
			Thread.Sleep(2500);
			try
			{
				string filename= Browser.Browser.GetFilenameFromUrl(base.Dom.url);
				if (filename != currentUrl)
				{
					// Runs on the check thread, so this Navigate takes the synch lock too.
					Navigate(base.Dom.url);
					HandleDocumentComplete(filename);
				}
			}
			catch{}
		}

		/// <summary>
		/// Handles showing of the context menu
		/// </summary>
		public void ShowContextMenu(Point p, IHTMLElement element)
		{
			if (activeModule != null)
			{
				try
				{
					object readOnly= element.getAttribute("readonly", 0);
					// The attribute may come back as a boolean or as another type; only a boolean
					// true counts as read-only here.
					bool isReadonly= readOnly is Boolean && (bool) readOnly;
					string isText= Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as string;

					// save context
					contextDoc= element.document as IHTMLDocument;
					fullCellId= element.id;
					// Page ids may carry a prefix; only the text after the last underscore is the
					// module's cell id, e.g. "sheet1_B4" gives "B4".
					contextCellId= element.id.IndexOf("_") == -1 ? element.id : element.id.Substring(element.id.LastIndexOf("_") + 1);

					// undo
					ctxRestoreItem.Enabled= activeModule.IsModified(contextCellId);
					// cut
					ctxCutItem.Enabled= false;
					// copy
					ctxCopyItem.Enabled= true;
					// paste
					ctxPasteItem.Enabled= (element.tagName.ToLower() == "input" && !isReadonly && isText != null);
					// show menu
					contextMenu.Show(host.TopForm, p);
				}
				catch (Exception) {}
			}
		}

		/// <summary>
		/// Unlike ShowContextMenu, the full and short cell ids are the same here, with no
		/// underscore stripping.
		/// </summary>
		protected override void ShowControlContextMenu(Point p)
		{
			if (activeModule != null)
			{
				try
				{
					IHTMLDocument2 doc= GetDom() as IHTMLDocument2;
					if (doc != null)
					{
						IHTMLElement elem= doc.activeElement;
						fullCellId= contextCellId= elem.id;
				
						string isText= Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as string;
						object readOnly= elem.getAttribute("readonly", 0);
						// The readonly attribute can be the boolean true or the string "readonly",
						// so both forms are accepted.
						bool isReadonly= (readOnly is Boolean && (bool) readOnly) || (readOnly is String && ((string) readOnly).ToLower() == "readonly");

						// undo
						ctxRestoreItem.Enabled= activeModule.IsModified(contextCellId);
						// Copy and paste are offered only for text inputs; every other element has
						// all three edit items disabled.
						if (doc.activeElement is IHTMLInputElement && (doc.activeElement as IHTMLInputElement).type == "text")
						{
							// cut
							ctxCutItem.Enabled= false;
							// copy
							ctxCopyItem.Enabled= true;
							// paste
							ctxPasteItem.Enabled= (isText != null && !isReadonly);
						}
						else
						{
							ctxCutItem.Enabled= ctxCopyItem.Enabled= ctxPasteItem.Enabled= false;
						}
						// show menu
						contextMenu.Show(host.TopForm, p);
					}
				}
				catch (Exception) {}
			}
		}

		private IHTMLDocument GetDom()
		{
			IHTMLDocument currentContext= browser.Document as IHTMLDocument;
			if (currentContext != null)
			{
				// attempt to get a reference to the current context
				IHTMLDocument2 doc= browser.Document as IHTMLDocument2;
				// check if iframe
				IHTMLElement elem= doc.activeElement;
				// When focus is inside the details iframe, the menu acts on the frame's document,
				// not the outer page.
				if (elem is HTMLIFrameClass || elem.tagName.ToLower() == "iframe" || elem.id == "detailsFrame")
				{
					// Index 0 picks the first frame in the page.
					object o= 0;
					if (doc.frames != null)
					{
						HTMLWindow2Class frame= doc.frames.item(ref o) as HTMLWindow2Class;
						if (frame != null)
							currentContext= frame.document;
					}
				}
			}
			return currentContext;
		}
        #region IOleCommandTarget Members

        public override void TranslateAccelerator(ref tagMSG lpMsg, ref Guid pGuidCmdGroup, uint nCmdID)
		{
			// The COM result thrown below: 0 means the key was handled here, 1 leaves it to the
			// browser.
			int res= 1; // won't deal with if
							
			// trap key event
			if (lpMsg.message == 0x100) { // WM_KEYDOWN
				// Only the low byte of wParam is kept, so the switch sees just the virtual-key
				// code.
				lpMsg.wParam= lpMsg.wParam & 0xFF;
				// check ctrl key
				if (Browser.Browser.GetAsyncKeyState(17) < 0)
				{
					switch (lpMsg.wParam)
					{
						case 79: // Ctrl-O
							// Raising ControlRequest with no subscriber throws a
							// NullReferenceException here.
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.Open));
							res= 0;
							break;
						case 78: // Ctrl-N
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.New));
							res= 0;
							break;
						case 83: // Ctrl-S
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.Save));
							res= 0;
							break;
						// Ctrl-A and Ctrl-P are marked handled with no action so the browser does
						// not select all or print.
						case 65: // Ctrl-A
							res= 0; // eat
							break;
						case 80: // Ctrl-P
							res= 0;
							break;
						case 116: // Ctrl-F5
							try
							{
								Win32.LaunchNotepad(HttpUtility.UrlDecode(displayedUrl).Substring(8).Replace("/", "\\"),
								ActiveModule == null || ActiveModule.WorkingDirectory == null ? "" :
								ActiveModule.WorkingDirectory);
							}
							catch (Exception) {}
							// Left at 1 so the browser still processes the key after the editor is
							// launched.
							res= 1;
							break;
						case 68: // Ctrl-D
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.Demo));
							res= 0;
							break;
						case 87: // Ctrl-W
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.ViewWorksheets));
							res= 0;
							break;
						case 77: // Ctrl-M
							ControlRequest(this, new ControlRequestEventArgs(ContentBrowser.ControlEvents.ViewModifiedCells));
							res= 0;
							break;
					}
				}
				else
				{
					if (lpMsg.wParam == 116)
					{ // key was F5
						Refresh();
						res= 0;
					}
				}
			}

			// The result is always reported by throwing a COMException carrying res as its
			// HRESULT, even on success.
			throw new COMException("", res);
		}

		#endregion

		/// <summary>
		/// required for the safe zone reading (for external script access)
		/// </summary>
		public override void GetExternal(out object ppDispatch)
		{
			// Page script reaches the active module through window.external.
			ppDispatch= activeModule;			
		}

		/// <summary>
		/// Attempts to restore (undo) a modified cell
		/// Updates the current page with original value
		/// </summary>
		// undo has changed due to the AxWebBrowser object
		// instead of getting the current cell from the current selection
		// we use a reference to the browser event args and attempt to
		// grab the cell from there
		private void OnCtxRestoreClick(object sender, System.EventArgs e)
		{
			if (activeModule != null)
			{
				activeModule.Restore(contextCellId);
				// update
				IHTMLDocument doc= (contextDoc != null) ? contextDoc : GetDom();
				if (doc != null)
				{
					Type type= doc.Script.GetType();
					try
					{
						type.InvokeMember("LoadForm", BindingFlags.InvokeMethod, null, doc.Script, null);
					}
					catch(Exception) {}
					// Clearing the saved document makes the next menu action resolve the document
					// again.
					contextDoc= null;
				}
			}
		}

		/// <summary>
		/// Cuts the current text selection
		/// </summary>
		private void OnCtxCutClick(object sender, System.EventArgs e)
		{
			if (activeModule != null)
			{
				IHTMLDocument doc= (contextDoc != null) ? contextDoc : GetDom();
				IHTMLDocument2 doc2= doc as IHTMLDocument2;
				if (doc != null)
				{
					Type type= doc.Script.GetType();
					try
					{
						IHTMLInputElement elem= doc2.activeElement as IHTMLInputElement;
						IHTMLSelectionObject selection= doc2.selection;
						if (elem != null)
						{
							Clipboard.SetDataObject(elem.value, true);
							doc2.selection.empty();
							// The cell is set from the element value read before the selection is
							// emptied.
							activeModule.Set(contextCellId, elem.value);
							type.InvokeMember("LoadForm", BindingFlags.InvokeMethod, null, doc.Script, null);
						}
					}
					catch(Exception) {}

					contextDoc= null;
				}
			}
		}

		/// <summary>
		/// Copies the current text selection
		/// </summary>
		private void OnCtxCopyClick(object sender, System.EventArgs e)
		{
			if (activeModule != null)
			{
				IHTMLDocument doc= (contextDoc != null) ? contextDoc : GetDom();
				IHTMLDocument2 doc2= doc as IHTMLDocument2;
				if (doc != null)
				{
					Type type= doc.Script.GetType();
					try
					{
						IHTMLInputElement elem= doc2.activeElement as IHTMLInputElement;
						IHTMLSelectionObject selection= doc2.selection;
						if (elem != null)
							Clipboard.SetDataObject(elem.value, true);
					}
					catch(Exception) {}

					contextDoc= null;
				}
			}
		}

		/// <summary>
		/// Pastes the current clipboard text
		/// </summary>
		private void OnCtxPasteClick(object sender, System.EventArgs e)
		{
			if (activeModule != null)
			{
				IHTMLDocument doc= (contextDoc != null) ? contextDoc : GetDom();
				if (doc != null)
				{
					Type type= doc.Script.GetType();
					try
					{
						// check if a number cell and pasted text has % sign
						string symbol= activeModule.Get("CurrencySymbol") as string;
						string text= Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as string;
						// Only numeric cells are cleaned, and only the first matching rule
						// applies: percent, then currency symbol, then text after a space.
						if (activeModule.IsNumeric(contextCellId))
						{
							if (text.Contains("%"))
							{
								// A percent becomes a fraction, e.g. "15%" gives 0.15; text that
								// fails to convert throws and the paste is dropped.
								text= (Convert.ToDouble(text.Replace("%", "")) / 100).ToString();
							}
							else if (text.Contains(symbol))
							{
								text= text.Replace(symbol, "");
							}
							else if (text.Contains(" "))
							{
								// Keeps the text before the first space, e.g. "12 units" gives
								// "12".
								text= text.Substring(0, text.IndexOf(' '));
							}
						}
						// The cell is set before LoadForm so the reloaded form shows the pasted
						// value.
						activeModule.Set(contextCellId, text);
						type.InvokeMember("LoadForm", BindingFlags.InvokeMethod, null, doc.Script, null);
					}
					catch(Exception) {}

					contextDoc= null;
				}
			}
		}
	}
}
