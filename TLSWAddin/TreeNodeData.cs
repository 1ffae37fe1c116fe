/*
 * Folder nodes of the TL tree, plus a root variant. A node knows its server path, resolves its
 * local path lazily through the server, and fetches its subfolders and files from the server on
 * first request. Both lists are cached until asked for again with force. Each subfolder becomes a
 * new node on its server path, carrying the overlay type the server returned for it. DataKey turns
 * the overlay type into an image key, and DrawOverlayIcon builds a 16-pixel icon from a base image
 * and an overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ObmeLix.Common;
using TLServerLib;

namespace TLSWAddin
{
    /// <summary>
    /// ツリーデータのフォルダ情報を格納する
    /// </summary>
    internal class TreeNodeData : MutexItemData
    {
        /// <summary>
        /// Null until GetFolderList first succeeds, then reused until a forced reload.
        /// </summary>
        protected TreeNodeData[] treeNodeDataList = null;
        protected List<string> subfileItemList = null;

        /// <summary>コンストラクタ</summary>
        /// <param name="name">名称</param>
        /// <param name="server">サーバー側パス</param>
        /// <param name="local">ローカル側パス</param>
        public TreeNodeData(string name, string server, string local) :
            base(name, server, local)
        {
        }
        /// <summary>コンストラクタ</summary>
        /// <param name="name">名称</param>
        /// <param name="path">パス</param>
        /// <param name="server">サーバー側パスか</param>
        /// <param name="type">オーバーレイタイプ</param>
        public TreeNodeData(string name, string path, bool server, OverlayType type) :
            base(name, path, server)
        {
            OverlayIconType = type;
        }

        internal override eDataType dataType { get { return eDataType.eFolder; } }
        public override bool IsFolder { get { return true; } }
        /// <summary>
        /// Only the getter is overridden; the inherited setter still stores into the same field.
        /// </summary>
        public override string LocalPath
        {
            get
            {
                if(string.IsNullOrEmpty(localPath))
                {
                    // On the first read with no local path, the server maps the server path to a
                    // local one and the result is kept in the field.
                    SwAddin.GetTLServer().ServerToLocal(serverPath, out localPath);
                }

                return localPath;
            }
        }
        /// <summary>
        /// 画像データファイルの参照キーを取得する
        /// </summary>
        public override string DataKey
        {
            get
            {
                switch (overlayType)
                {
                    case OverlayType.eWarning: return "warningfolder";
                    case OverlayType.eSelfCheckout: return "checkoutfolder";
                    case OverlayType.eOtherCheckout: return "othercheckfolder";
                    case OverlayType.ePlus: return "plusfolder";
                    case OverlayType.eRefresh: return "refreshfolder";
                    case OverlayType.eReadonly: return "readonlyfolder";
                    default: return "folder";
                }
            }
        }
        /// <summary>
        /// オーバーレイアイコンを描画する
        /// </summary>
        /// <param name="baseimg">基準画像</param>
        /// <param name="overlayimg">オーバーレイの画像</param>
        /// <param name="sizeType">基準画像のサイズタイプ</param>
        /// <param name="img">表示用画像</param>
        /// <returns>描画に成功したら true、失敗したら false</returns>
        public bool DrawOverlayIcon(Image baseimg, Image overlayimg, eImageSize sizeType, out Image img)
        {
            if (baseimg == null) { img = null; return false; }

            //画像作成
            img = new Bitmap(16, 16);

            try
            {
                using (Graphics graphics = Graphics.FromImage(img))
                {
                    //描画位置調整
                    int x = 0, y = 0;
                    if (baseimg.Width < 16)
                    {
                        // Centres a smaller base image: a 10-pixel-wide image gives x = 8 - 5 = 3,
                        // leaving 3 pixels on each side. Images 16 pixels or wider start at 0 and
                        // are clipped.
                        x = 8 - baseimg.Width / 2;
                    }

                    if (baseimg.Height < 16)
                    {
                        y = 8 - baseimg.Height / 2;
                    }

                    //描画
                    graphics.DrawImage(baseimg, new Rectangle(x, y, baseimg.Width, baseimg.Height));
                    if (overlayimg != null)
                    {
                        // The overlay is drawn at its own size from the top-left corner, over the
                        // base image.
                        graphics.DrawImage(overlayimg, new Rectangle(0, 0, overlayimg.Width, overlayimg.Height));
                    }

                    graphics.Dispose();
                }
                return true;
            }
            catch (Exception e)
            {
                // On failure img still holds the new blank bitmap, but false is returned.
                Log.WriteLine(e.ToString());
                return false;
            }
        }
        /// <summary>
        /// リビジョン登録キーから管理しているサブフォルダを取得する
        /// </summary>
        /// <param name="force">強制更新フラグ</param>
        /// <returns>サブフォルダの情報</returns>
        public TreeNodeData[] GetFolderList(bool force = false)
        {
            // Queries the server only on the first call or when forced; otherwise the cached array
            // is returned.
            if (treeNodeDataList == null | force)
            {
                try
                {
                    ITLServer server = SwAddin.GetTLServer();

                    string path = serverPath;
                    // A node built from a local path asks the server with that path instead.
                    if (string.IsNullOrEmpty(path)) path = LocalPath;

                    server.GetSubFoldersEx(path, out object folders, out object types);
                    if (folders != null)
                    {
                        string[] pathList = folders as string[];
                        // The types array is read in step with folders: entry i gives the overlay
                        // type of folder i.
                        int[] typeList = types as int[];
                        if (pathList != null)
                        {
                            treeNodeDataList = new TreeNodeData[pathList.Length];
                            for (int i = 0; i < pathList.Length; ++i)
                            {
                                // Children are built as server-path nodes, so their local paths
                                // are resolved lazily later.
                                treeNodeDataList[i] = new TreeNodeData(PathIO.GetFileName(pathList[i]), pathList[i], true, (OverlayType)typeList[i]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On error the previous list, or null, is returned and the message is kept in
                    // Error.Message.
                    Log.WriteLine(ex.ToString());
                    Error.Message = ex.Message;
                }
            }

            return treeNodeDataList;
        }
        /// <summary>
        /// リビジョン登録キーから管理しているサブファイルを取得する
        /// </summary>
        /// <param name="force">強制更新フラグ</param>
        /// <returns>サブファイル</returns>
        public string[] GetFileList(bool force = false)
        {
            if (subfileItemList == null | force)
            {
                // A forced reload empties the current list first, so if the server then returns
                // nothing the caller gets an empty array instead of the old names.
                if (subfileItemList != null & force) subfileItemList.Clear();

                try
                {
                    // When no server object is returned, the list is left as it is and no
                    // exception is raised.
                    ITLServer server = SwAddin.GetTLServer();
                    if (server != null)
                    {
                        string path = serverPath;
                        if (string.IsNullOrEmpty(path)) path = LocalPath;

                        server.GetSubFiles(path, out object files);
                        if (files != null)
                        {
                            string[] filelist = files as string[];
                            if (filelist != null)
                            {
                                subfileItemList = filelist.ToList();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex.ToString());
                    Error.Message = ex.Message;
                }
            }

            // Returns a new array on each call, so callers cannot change the cached list; null
            // until a list has been fetched.
            return subfileItemList != null ? subfileItemList.ToArray() : null;
        }
    }
    /// <summary>
    /// ツリーデータのルートフォルダ情報を格納する
    /// </summary>
    internal class TreeRootData : TreeNodeData
    {
        /// <summary>コンストラクタ</summary>
        /// <param name="name">名称</param>
        /// <param name="server">サーバー側パス</param>
        /// <param name="local">ローカル側パス</param>
        public TreeRootData(string name, string server, string local) :
            base(name, server, local)
        {
            // The root reads its overlay type from the add-in as soon as it is made, while child
            // folders take theirs from the server listing.
            RefreshOverlayIconType();
        }

        internal override eDataType dataType { get { return eDataType.eRoot; } }
        public override string DataKey
        {
            get
            {
                // Roots have no plus variant, so ePlus and any type not listed fall to the plain
                // root key.
                switch (overlayType)
                {
                    case OverlayType.eWarning: return "warningroot";
                    case OverlayType.eSelfCheckout: return "checkoutroot";
                    case OverlayType.eRefresh: return "refreshroot";
                    case OverlayType.eOtherCheckout: return "othercheckroot";
                    case OverlayType.eReadonly: return "readonlyroot";
                    default: return "root";
                }
            }
        }
    }
}
