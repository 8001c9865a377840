// Stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw, SHDocVw), which is
// Windows COM and can't be had here. It is a plain WinForms control with the members that the
// browser (002) and the content loader (005) use: Navigate records the location, keeps the
// history and raises CommandStateChange and DocumentComplete; Document is a stand-in document
// (mshtml) for that location. It does not render HTML or run page script.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SHDocVw
{
    public enum OLECMDID { OLECMDID_PRINT = 6 }

    public enum OLECMDEXECOPT { OLECMDEXECOPT_DONTPROMPTUSER = 2 }
}

namespace AxSHDocVw
{
    public class DWebBrowserEvents2_DocumentCompleteEvent
    {
        public object pDisp;
        public object uRL;

        public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL)
        {
            this.pDisp = pDisp;
            this.uRL = uRL;
        }
    }

    public class DWebBrowserEvents2_CommandStateChangeEvent
    {
        public int command;
        public bool enable;

        public DWebBrowserEvents2_CommandStateChangeEvent(int command, bool enable)
        {
            this.command = command;
            this.enable = enable;
        }
    }

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);
    public delegate void DWebBrowserEvents2_CommandStateChangeEventHandler(object sender, DWebBrowserEvents2_CommandStateChangeEvent e);

    public class AxWebBrowser : Control, ISupportInitialize
    {
        const int CSC_NAVIGATEFORWARD = 1, CSC_NAVIGATEBACK = 2, navNoHistory = 2;

        private readonly List<string> history = new List<string>();
        private int position = -1;
        private mshtml.HTMLDocumentClass document;

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_CommandStateChangeEventHandler CommandStateChange;

        public Form ContainingControl { get; set; }
        public virtual bool RegisterAsDropTarget { get; set; }
        public virtual object Document { get { return document; } }
        public virtual string LocationURL { get { return position < 0 ? "" : history[position]; } }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>With navNoHistory in Flags the location replaces the current history entry.</summary>
        public virtual void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            bool noHistory = Flags is int && ((int)Flags & navNoHistory) != 0 && position >= 0;
            if (!noHistory)
                position++;
            history.RemoveRange(position, history.Count - position);
            history.Add(URL);
            Load();
        }

        public virtual void GoBack() { Go(-1); }

        public virtual void GoForward() { Go(1); }

        /// <summary>Printing has no device here: the command is accepted and does nothing.</summary>
        public virtual void ExecWB(SHDocVw.OLECMDID cmdID, SHDocVw.OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut) { }

        private void Go(int step)
        {
            if (position + step < 0 || position + step >= history.Count)
                throw new COMException("Unspecified error", unchecked((int)0x80004005));
            position += step;
            Load();
        }

        private void Load()
        {
            document = new mshtml.HTMLDocumentClass(history[position]);
            if (CommandStateChange != null)
            {
                CommandStateChange(this, new DWebBrowserEvents2_CommandStateChangeEvent(CSC_NAVIGATEFORWARD, position < history.Count - 1));
                CommandStateChange(this, new DWebBrowserEvents2_CommandStateChangeEvent(CSC_NAVIGATEBACK, position > 0));
            }
            if (DocumentComplete != null)
                DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(this, history[position]));
        }
    }
}
