using System;
using SolidWorks.Interop.sldworks;
using ObmeLix.Common;

namespace TLSWAddin
{
    public partial class SwAddin
    {
        /// <summary>
        /// SolidWorks のイベントを結び付ける
        /// </summary>
        public bool AttachSwEvents()
        {
            try
            {
                // Each handler added here must be removed in DetachSwEvents using the same method.
                SwEventPtr.ActiveDocChangeNotify += new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
                SwEventPtr.DocumentLoadNotify2 += new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
                SwEventPtr.FileNewNotify2 += new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
                SwEventPtr.ActiveModelDocChangeNotify += new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
                SwEventPtr.FileOpenPreNotify += new DSldWorksEvents_FileOpenPreNotifyEventHandler(FileOpenPreNotify);
                SwEventPtr.FileOpenPostNotify += new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
                // If one subscription throws, the earlier ones stay attached and false is
                // returned.
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// SolidWorks のイベントを切り離す
        /// </summary>
        public bool DetachSwEvents()
        {
            try
            {
                // A new delegate still removes the old one, because delegate equality compares
                // target and method.
                SwEventPtr.ActiveDocChangeNotify -= new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
                SwEventPtr.DocumentLoadNotify2 -= new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
                SwEventPtr.FileNewNotify2 -= new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
                SwEventPtr.ActiveModelDocChangeNotify -= new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
                SwEventPtr.FileOpenPreNotify -= new DSldWorksEvents_FileOpenPreNotifyEventHandler(FileOpenPreNotify);
                SwEventPtr.FileOpenPostNotify -= new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }
    }

    public partial class PartEventHandler
    {
        public override bool AttachEventHandlers()
        {
            doc.FileSavePostNotify += new DPartDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify += new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            // Views are connected after the document events. ConnectModelViews always returns
            // true, so its result is ignored.
            ConnectModelViews();
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.FileSavePostNotify -= new DPartDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify -= new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            // Views are detached before the addin is told to drop this document.
            DisconnectModelViews();
            userAddin.DetachModelEventHandler(document);
            return true;
        }
    }

    /// <summary>
    /// アセンブリのドキュメント処理を管理する
    /// </summary>
    public class AssemblyEventHandler : DocumentEventHandler
    {
        AssemblyDoc doc;

        /// <summary>コンストラクタ</summary>
        /// <param name="modDoc">ドキュメントクラスのオブジェクト</param>
        /// <param name="addin">アドインのオブジェクト</param>
        public AssemblyEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            // doc is still null while the base constructor runs RefreshStatus, which uses only
            // document.
            doc = (AssemblyDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            doc.FileSavePostNotify += new DAssemblyDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify += new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            ConnectModelViews();
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.FileSavePostNotify -= new DAssemblyDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify -= new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            DisconnectModelViews();
            userAddin.DetachModelEventHandler(document);
            return true;
        }
    }

    /// <summary>
    /// 図面のドキュメント処理を管理する
    /// </summary>
    public class DrawingEventHandler : DocumentEventHandler
    {
        DrawingDoc doc;

        /// <summary>コンストラクタ</summary>
        /// <param name="modDoc">ドキュメントクラスのオブジェクト</param>
        /// <param name="addin">アドインのオブジェクト</param>
        public DrawingEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            // As in AssemblyEventHandler, doc is unset during the base constructor's
            // RefreshStatus.
            doc = (DrawingDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            doc.FileSavePostNotify += new DDrawingDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify += new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
            ConnectModelViews();
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.FileSavePostNotify -= new DDrawingDocEvents_FileSavePostNotifyEventHandler(OnFileSavePostNotify);
            doc.DestroyNotify -= new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
            DisconnectModelViews();
            userAddin.DetachModelEventHandler(document);
            return true;
        }
    }

    public partial class DocView
    {
        public bool AttachEventHandlers()
        {
            mView.DestroyNotify2 += new DModelViewEvents_DestroyNotify2EventHandler(OnDestroy);
            mView.RepaintNotify += new DModelViewEvents_RepaintNotifyEventHandler(OnRepaint);
            return true;
        }

        public bool DetachEventHandlers()
        {
            mView.DestroyNotify2 -= new DModelViewEvents_DestroyNotify2EventHandler(OnDestroy);
            mView.RepaintNotify -= new DModelViewEvents_RepaintNotifyEventHandler(OnRepaint);
            // Removing itself from the parent's table keeps that table in step when a view is
            // destroyed on its own.
            parent.DetachModelViewEventHandler(mView);
            return true;
        }
    }
}
