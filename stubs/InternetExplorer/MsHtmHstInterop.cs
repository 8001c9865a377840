// Stand-in for the MsHtmHstInterop types (the IDocHostUIHandler interface of mshtmhst.idl and
// the structures it passes) that the browser (002) implements and reads.
using System;

namespace MsHtmHstInterop
{
    public interface IDataObject { }
    public interface IDropTarget { }
    public interface IOleCommandTarget { }
    public interface IOleInPlaceActiveObject { }
    public interface IOleInPlaceFrame { }
    public interface IOleInPlaceUIWindow { }

    public struct tagPOINT { public int x, y; }

    public struct tagRECT { public int left, top, right, bottom; }

    public struct tagMSG
    {
        public IntPtr hwnd;
        public uint message;
        public uint wParam;
        public int lParam;
        public uint time;
        public tagPOINT pt;
    }

    public struct _DOCHOSTUIINFO
    {
        public uint cbSize;
        public uint dwFlags;
        public uint dwDoubleClick;
        public IntPtr pchHostCss;
        public IntPtr pchHostNS;
    }

    public interface ICustomDoc
    {
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    }

    /// <summary>
    /// Unlike the interop interface, this one has no ComImport or Guid attributes, so an
    /// implementation can be called only from managed code, such as through the mshtml stub's
    /// UIHandler.
    /// </summary>
    public interface IDocHostUIHandler
    {
        void ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved);
        void GetHostInfo(ref _DOCHOSTUIINFO pInfo);
        void ShowUI(uint dwID, IOleInPlaceActiveObject pActiveObject, IOleCommandTarget pCommandTarget, IOleInPlaceFrame pFrame, IOleInPlaceUIWindow pDoc);
        void HideUI();
        void UpdateUI();
        void EnableModeless(int fEnable);
        void OnDocWindowActivate(int fActivate);
        void OnFrameWindowActivate(int fActivate);
        void ResizeBorder(ref tagRECT prcBorder, IOleInPlaceUIWindow pUIWindow, int fRameWindow);
        void TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);
        void GetOptionKeyPath(out string pchKey, uint dw);
        void GetDropTarget(IDropTarget pDropTarget, out IDropTarget ppDropTarget);
        void GetExternal(out object ppDispatch);
        void TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut);
        void FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
    }
}
