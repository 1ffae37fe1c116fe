/*
 * Compares two revisions of one file. Each revision is downloaded into its own subfolder of a new
 * temp folder, and the two copies go to the compare plug-in chosen by the current revision's
 * extension. Analyze keeps the resulting diff in Texts, and LoadDB reads a stored diff back into
 * Texts.
 */
using System;
using System.IO;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Compares the data of two revisions of a file with the plug-in for its type. The result of
    /// a revision against the one before it is kept in FILECOMPARE.
    /// </summary>
    public class CompareManager
    {
        private readonly Revision before;
        private readonly Revision current;

        public CompareManager(Revision before, Revision current)
        {
            this.before = before;
            this.current = current;
        }

        public TLDiffText[] Texts { get; private set; } = new TLDiffText[0];

        /// <summary>
        /// 保存済みの比較結果を読み込み
        /// </summary>
        public bool LoadDB(Type dbclass)
        {
            // dbclass must be a Database.History type with a parameterless constructor; the stored
            // diff is looked up by the current revision's master ID and revision ID.
            using (var db = (Database.History)Activator.CreateInstance(dbclass))
            {
                if (!db.CreateTable()) return false;
                var texts = db.GetCompares(db.GetMasterID(this.current.MasterPath), this.current.ID);
                // A diff with no entries counts as not stored: Texts keeps its previous value, and
                // false tells the caller to run Analyze.
                if (texts.Count == 0) return false;
                this.Texts = texts.ToArray();
                return true;
            }
        }

        public bool Analyze()
        {
            string folder = CreateTempFolder();
            try
            {
                string path1, path2;
                // The subfolders "1" and "2" keep the two copies apart even when both revisions
                // have the same file name.
                if (!Download(this.before, folder, "1", out path1) || !Download(this.current, folder, "2", out path2)) return false;

                var texts = AddinManager.GetCompare(this.current.Ext, false).Compare(path1, path2);
                if (texts == null) return false;
                this.Texts = texts;

                // Only a diff against the revision directly before the current one is saved,
                // because LoadDB finds it by the current revision alone.
                if (this.before.EqualID(this.current.Before))
                {
                    using (var db = this.current.Owner.OpenDB())
                    {
                        db.AddCompares(db.GetMasterID(this.current.MasterPath), this.current.ID, texts);
                    }
                }
                return true;
            }
            finally
            {
                // Runs on every exit, including failed downloads and exceptions.
                PathIO.DeleteDirectory(folder, true);
            }
        }

        /// <summary>
        /// Opens both revisions in the compare tool; the copies stay for the tool to read.
        /// </summary>
        public bool Open()
        {
            string folder = CreateTempFolder();
            string path1, path2;
            if (!Download(this.before, folder, "1", out path1) || !Download(this.current, folder, "2", out path2)) return false;
            return AddinManager.GetCompare(this.current.Ext, true).Open(path1, path2);
        }

        private static string CreateTempFolder()
        {
            return PathIO.CombinePath(Path.GetTempPath(), "TLCompare_" + Guid.NewGuid().ToString("N"));
        }

        private static bool Download(Revision rev, string folder, string name, out string path)
        {
            path = null;
            if (rev == null) return false;
            // The path is folder/name/revision name, and its parent folder is passed as the
            // download target.
            path = PathIO.CombinePath(PathIO.CombinePath(folder, name), rev.Name);
            return new MutexManager(null).Download(new[] { rev }, PathIO.GetParentPath(path), null);
        }
    }
}
