using System;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The folders whose file changes are kept in the local history, stored in the history
    /// database.
    /// </summary>
    public class HistoryDirManager : FileDirManager
    {
        public override bool Load()
        {
            try
            {
                using (var db = new Database.History())
                {
                    if (!db.CreateTable()) return false;
                    bool ret = db.GetManageFolders(ManageType.eInclude, out this.inclist);
                    return db.GetManageFolders(ManageType.eExclude, out this.exclist) && ret;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        public override bool Save()
        {
            using (var db = new Database.History())
            {
                return db.CreateTable() && db.SetManageFolders(this.Includes, this.Excludes);
            }
        }
    }
}
