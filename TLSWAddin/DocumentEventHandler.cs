/*
 * Tracks one open model for the add-in: it reads the file's lock status from the TL server into
 * read-only flags and keeps one DocView per model view. RefreshStatus runs from the constructor
 * and again when a save reports a different path. It clears all four flags first, then fills them
 * only as far as mutex support, a saved path and a reachable server allow. ConnectModelViews and
 * DisconnectModelViews add and remove views in openModelViews, keyed by the ModelView itself,
 * while subclasses supply how document events are attached and detached.
 */
using System;
using System.Linq;
using ObmeLix.Common;

namespace TLSWAddin
{
    /// <summary>
    /// ドキュメント基本機能を定義する
    /// </summary>
    public abstract class DocumentEventHandler
    {
        /// <summary>ドキュメントにイベント発生を結び付ける</summary>
        /// <returns>関数が成功したら true、失敗したら false。</returns>
        public abstract bool AttachEventHandlers();
        /// <summary>ドキュメントからイベント発生を切り離す</summary>
        /// <returns>関数が成功したら true、失敗したら false。</returns>
        public abstract bool DetachEventHandlers();
        /// <summary>自分がチェックアウト中か（チェックアウトされていなければ null）</summary>
        public bool? IsCheckout { get; private set; }
        /// <summary>サーバーにファイルが存在しているか</summary>
        public bool IsExistServer { get; private set; }
        /// <summary>作業フォルダにファイルが存在しているか</summary>
        public bool IsExistWork { get; private set; }
        /// <summary>TL有効か</summary>
        public bool IsEnabledMutex { get; private set; }

        protected SolidWorks.Interop.sldworks.ISldWorks iSwApp = null;
        protected SolidWorks.Interop.sldworks.ModelDoc2 document = null;
        protected SwAddin userAddin = null;
        /// <summary>
        /// Maps each ModelView to the DocView wrapping it; the keys are the view objects
        /// themselves, so a view already present is never wrapped twice.
        /// </summary>
        protected System.Collections.Hashtable openModelViews = new System.Collections.Hashtable();
        /// <summary>
        /// Path seen by the last RefreshStatus, empty for a model that was never saved;
        /// OnFileSavePostNotify compares the saved file name against it.
        /// </summary>
        protected string filepath = string.Empty;

        /// <summary>コンストラクタ</summary>
        /// <param name="modDoc">ドキュメントクラスのオブジェクト</param>
        /// <param name="addin">アドインのオブジェクト</param>
        public DocumentEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc, SwAddin addin)
        {
            IsCheckout = null;
            IsExistServer = false;
            IsExistWork = false;
            IsEnabledMutex = false;

            document = modDoc;
            userAddin = addin;
            // Read through the add-in, so addin must not be null here even though RefreshStatus
            // itself accepts a null userAddin.
            iSwApp = userAddin.SwApp;

            // Runs the status query once at creation, so the flags reflect the server before any
            // event arrives.
            RefreshStatus();
        }
        /// <summary>
        /// 各種ステータスと管理情報を更新する
        /// </summary>
        public void RefreshStatus()
        {
            IsCheckout = null;
            IsExistServer = false;
            IsExistWork = false;
            IsEnabledMutex = false;

            filepath = document.GetPathName();

            // With mutex support off, all flags stay at their cleared values: IsCheckout null and
            // the other three false.
            IsEnabledMutex = userAddin?.IsEnableMutex ?? false;
            if (!IsEnabledMutex) return;

            string path = document.GetPathName();
            // An unsaved model has no path, so there is nothing to ask the server about and the
            // flags stay cleared.
            if (string.IsNullOrEmpty(path)) return;

            TLServerLib.ITLServer server = SwAddin.GetTLServer();
            if (server == null) return;

            // Only one path is asked for, so each returned array is read at index 0; the date and
            // size results are not used here.
            server.GetKeyDates(new string[] { path },
                out object serverData, out object localData,
                out object dateData, out object sizeData, out object checkoutData);

            string[] servers = serverData as string[];
            string[] locals = localData as string[];
            string[] dates = dateData as string[];
            string[] users = checkoutData as string[];

            // null when nobody holds the file; otherwise true only when the holder equals the
            // Windows login name, ignoring letter case as Windows does.
            IsCheckout = !string.IsNullOrEmpty(users[0])
                ? string.Compare(users[0], Environment.UserName, true) == 0
                : default(bool?);

            // A server or work copy counts as present only when a path came back and a file is
            // actually found at that path.
            IsExistServer = !string.IsNullOrEmpty(servers[0]) && PathIO.ExistsFile(servers[0]);
            IsExistWork = !string.IsNullOrEmpty(locals[0]) && PathIO.ExistsFile(locals[0]);
        }

        #region ModelView Event Handler
        /// <summary>
        /// ドキュメントのイベントを有効化する
        /// </summary>
        /// <returns>常に true を返す</returns>
        public bool ConnectModelViews()
        {
            SolidWorks.Interop.sldworks.ModelView mView =
                (SolidWorks.Interop.sldworks.ModelView)document.GetFirstModelView();

            while (mView != null)
            {
                // Skips views already wrapped, so calling this again after new windows open only
                // adds the new ones.
                if (!openModelViews.Contains(mView))
                {
                    DocView view = new DocView(userAddin, mView, this);
                    view.AttachEventHandlers();
                    openModelViews.Add(mView, view);
                }

                mView = (SolidWorks.Interop.sldworks.ModelView)mView.GetNext();
            }

            return true;
        }
        /// <summary>
        /// ドキュメントのイベントを無効化する
        /// </summary>
        /// <returns>無効化するのもがあれば true を返す</returns>
        public bool DisconnectModelViews()
        {
            int nCount = openModelViews.Count;

            if (nCount == 0)
            {
                return false;
            }

            // The keys are copied first because entries are removed from the table inside the
            // loop, which cannot be done while enumerating the table directly.
            object[] keyArray = new object[nCount];
            openModelViews.Keys.CopyTo(keyArray, 0);

            foreach (SolidWorks.Interop.sldworks.ModelView mView in keyArray)
            {
                DocView view = (DocView)openModelViews[mView];
                view.DetachEventHandlers();
                openModelViews.Remove(mView);
                view = null;
            }

            return true;
        }
        /// <summary>
        /// ドキュメントのイベントを無効化する
        /// </summary>
        /// <param name="mView">ドキュメントを格納しているビュークラス</param>
        /// <returns>常に true を返す</returns>
        public bool DetachModelViewEventHandler(SolidWorks.Interop.sldworks.ModelView mView)
        {
            // Drops the DocView for this view from the table; a view that is not in the table is
            // ignored and the result is still true.
            if (openModelViews.Contains(mView))
            {
                DocView view = (DocView)openModelViews[mView];
                openModelViews.Remove(mView);
                mView = null;
                view = null;
            }

            return true;
        }
        #endregion
        #region Document Event Handler
        /// <summary>ドキュメントの保存</summary>
        /// <param name="saveType">保存状態</param>
        /// <param name="FileName">ファイルパス</param>
        /// <returns>常に 0 を返す</returns>
        public int OnFileSavePostNotify(int saveType, string FileName)
        {
            // Refreshes only when the saved path differs from the cached one, as after Save As; a
            // plain save to the same file leaves the status as it was.
            if (!PathIO.Equal(FileName, filepath))
            {
                RefreshStatus();
            }

            return 0;
        }
        /// <summary>ドキュメントの破棄</summary>
        /// <returns>常に 0 を返す</returns>
        public int OnDestroy()
        {
            // How events are detached is decided by the subclass override.
            DetachEventHandlers();
            return 0;
        }
        #endregion
    }
}
