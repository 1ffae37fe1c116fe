/*
 * Caches FileItemData per server path and decides when an entry's dates, sizes, checkout user and
 * overlay image must be rebuilt. UpdateFileData is the main entry: it creates a missing entry,
 * then either does a quick comparison against the cached revision date, local write time and
 * checkout user, or falls through to ForceUpdateFileData for a full rewrite. Both paths end by
 * building the overlay image for the requested DisplayMode, and needUIUpdate tells the caller
 * whether anything visible changed. Exceptions are logged and turned into a null result.
 */
using System;
using System.Collections.Generic;
using TLSWAddin.Common;
using ObmeLix.Common;

namespace TLSWAddin
{
    internal class FileItemDataManager
    {
        /// <summary>
        /// Keys compare ignoring case, so paths that differ only in letter case share one entry.
        /// </summary>
        private Dictionary<string, FileItemData> fileItemDataList = new Dictionary<string, FileItemData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileItemDataManager() { }

        /// <summary>
        /// キャッシュ済みのファイルを取得する
        /// 存在しなければnullを返す
        /// </summary>
        /// <param name="key">ファイルのパス</param>
        /// <returns>ファイル情報</returns>
        public FileItemData FindCacheFile(string key)
        {
            // Returns the cached object itself, so changes the caller makes to it show in the
            // cache.
            if (fileItemDataList.ContainsKey(key)) return fileItemDataList[key];
            else return null;
        }
        /// <summary>
        /// 強制的にファイル情報を更新する
        /// </summary>
        /// <param name="data">ファイル情報</param>
        /// <param name="key">ファイルのパス</param>
        /// <param name="localPath">ローカルのパス</param>
        /// <param name="modified">更新日時</param>
        /// <param name="users">チェックアウトユーザー</param>
        /// <param name="size">サイズ</param>
        /// <param name="mode">描画サイズ</param>
        /// <returns></returns>
        private FileItemData ForceUpdateFileData(FileItemData data, string key, string localPath, string modified, string users, long size, DisplayMode mode)
        {
            // If the local file is missing, LocalDateModified and LocalSize keep their previous
            // values.
            bool isExistLocal = PathIO.ExistsFile(localPath);
            // fd is the same object as data, so every assignment below changes the cached entry in
            // place.
            FileItemData fd = data;
            fd.ServerPath = key;
            fd.LocalPath = localPath;
            fd.CheckoutUserName = users;
            // ServerPath, LocalPath and CheckoutUserName have already been written when this parse
            // fails and null is returned.
            if (!DateTime.TryParse(modified, out DateTime result))
            {
                return null;
            }

            fd.RevisionDateModified = result;
            DateTime dateTime = default(DateTime);
            // The local date and size are updated only when the local file exists and the value
            // could be read; otherwise they keep their earlier values.
            if (isExistLocal && PathIO.GetLastWriteTime(localPath, out dateTime))
            {
                fd.LocalDateModified = dateTime;
            }

            fd.ServerSize = size;
            long localSize = 0;
            if (isExistLocal && PathIO.GetFileSize(localPath, out localSize))
            {
                fd.LocalSize = localSize;
            }

            // The overlay type is recomputed from the add-in before the image for the requested
            // size is built; any mode other than the three named sizes gets the 16-pixel image.
            fd.RefreshOverlayIconType();
            switch (mode)
            {
                case DisplayMode.eExtraLarge:
                    fd.CreateOverlay256();
                    break;
                case DisplayMode.eLarge:
                    fd.CreateOverlay96();
                    break;
                case DisplayMode.eMedium:
                    fd.CreateOverlay48();
                    break;
                default:
                    fd.CreateOverlay16();
                    break;
            }

            return fd;
        }
        /// <summary>
        /// キャッシュ済みのファイルを更新する
        /// </summary>
        /// <param name="key">ファイルのパス</param>
        /// <param name="localPath">ローカルのパス</param>
        /// <param name="modified">更新日時</param>
        /// <param name="users">チェックアウトユーザー</param>
        /// <param name="size">サイズ</param>
        /// <param name="mode">描画サイズ</param>
        /// <param name="forceUpdate">強制更新の有効化</param>
        /// <param name="needUIUpdate">UI更新が必要か</param>
        /// <returns></returns>
        public FileItemData UpdateFileData(string key, string localPath, string modified, string users, long size, DisplayMode mode, bool forceUpdate, out bool needUIUpdate)
        {
            // Starts as true, so every path that does not prove the entry unchanged reports a UI
            // change.
            needUIUpdate = true;

            try
            {
                FileItemData fd;
                // A new entry has no dates, so DateModified is null and it goes through the full
                // update below.
                if (!fileItemDataList.ContainsKey(key))
                {
                    fileItemDataList[key] = new FileItemData(PathIO.GetName(key), key);
                }

                fd = fileItemDataList[key];
                // The quick path needs a cached date. DateModified gives the revision date for
                // eRefresh and eOtherCheckout and the local date otherwise, so an entry whose
                // local date was never read still goes to the full update.
                if (!forceUpdate && !(fd.DateModified == null))
                {
                    bool isExistLocal = PathIO.ExistsFile(localPath);
                    if (!DateTime.TryParse(modified, out DateTime modifiedDateTime))
                    {
                        needUIUpdate = false;
                        // This return lies outside the inner try, so no overlay is built when the
                        // server date cannot be parsed.
                        return null;
                    }

                    DateTime localDateTime = default(DateTime);
                    bool isExistDateTime = isExistLocal && PathIO.GetLastWriteTime(localPath, out localDateTime);
                    try
                    {
                        // Unchanged means the server date, the local write time and the checkout
                        // user all match the cache. Example: cached revision 10:00, local 10:05,
                        // no user; a call bringing the same three values returns the entry with
                        // needUIUpdate false.
                        if (fd.LocalDateModified != null && fd.RevisionDateModified != null && isExistDateTime &&
                            modifiedDateTime == fd.RevisionDateModified && localDateTime == fd.LocalDateModified)
                        {
                            if (fd.CheckoutUserName == users)
                            {
                                needUIUpdate = false;
                                return fd;
                            }
                        }

                        // Something differs, so the fields are rewritten; the local size and date
                        // change only when the local write time could be read.
                        fd.LocalPath = localPath;
                        fd.CheckoutUserName = users;
                        fd.ServerSize = size;
                        long localSize = 0;
                        if (isExistDateTime)
                        {
                            if (PathIO.GetFileSize(localPath, out localSize))
                            {
                                fd.LocalSize = localSize;
                            }
                        }

                        fd.RevisionDateModified = modifiedDateTime;
                        if (isExistDateTime) fd.LocalDateModified = localDateTime;
                        fd.RefreshOverlayIconType();
                    }
                    finally
                    {
                        // Also runs after the unchanged return above: if the overlay for this size
                        // was never built, it is built now and needUIUpdate turns true, so the
                        // caller still repaints.
                        switch (mode)
                        {
                            case DisplayMode.eExtraLarge:
                                if (fd.Overlay256 == null || needUIUpdate == true)
                                {
                                    needUIUpdate = true;
                                    fd.CreateOverlay256();
                                }
                                break;
                            case DisplayMode.eLarge:
                                if (fd.Overlay96 == null || needUIUpdate == true)
                                {
                                    needUIUpdate = true;
                                    fd.CreateOverlay96();
                                }
                                break;
                            case DisplayMode.eMedium:
                                if (fd.Overlay48 == null || needUIUpdate == true)
                                {
                                    needUIUpdate = true;
                                    fd.CreateOverlay48();
                                }
                                break;
                            default:
                                if (fd.Overlay16 == null || needUIUpdate == true)
                                {
                                    needUIUpdate = true;
                                    fd.CreateOverlay16();
                                }
                                break;
                        }
                    }

                    return fd;
                }

                needUIUpdate = true;
                // New entries, entries with no usable cached date, and forced updates all end up
                // here.
                return ForceUpdateFileData(fd, key, localPath, modified, users, size, mode);
            }
            catch (Exception e)
            {
                // Any failure, such as a null key reaching the dictionary, is logged and the
                // caller gets null.
                Log.WriteLine(e.ToString());
                return null;
            }
        }
        /// <summary>
        /// ファイル情報を登録する
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="item">ファイル情報</param>
        public void SetCacheFile(string key, FileItemData item)
        {
            // Overwrites any entry under this key as it stands, without rebuilding overlays or
            // dates.
            fileItemDataList[key] = item;
        }
    }
}
