/*
 * Base class for search engines. Its virtual checks default to allowing everything and being
 * enabled. Each engine must supply grouping, the main search over scope folders, and the add-in
 * search. ErrorMessage and Results start empty and are public fields shared with callers.
 */
using System.Collections.Generic;
using ObmeLix.Search.Common;
using ObmeLix.Search.Data;

namespace ObmeLix.Search.Engine
{
    public abstract class SearchEngine
    {
        public string ErrorMessage = string.Empty;

        public List<string> Results = new List<string>();

        public virtual bool Enable
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsSearchable(IEnumerable<string> dirs)
        {
            return true;
        }

        public virtual bool CheckExistPropertyTables(MSConditionData data)
        {
            return true;
        }

        public virtual bool CheckExistPropertyTables(string property)
        {
            return true;
        }

        public virtual bool CheckExistPropertyTables(GroupCondition[] groups, SearchCondition[] wheres)
        {
            return true;
        }

        public abstract bool GroupBy(GroupCondition[] groups, SearchCondition[] wheres, SearchDirectory[] dirs);

        public abstract bool Search(MSConditionData data, ScopePath[] dirs);

        /// <summary>
        /// notflg is optional and defaults to false when a caller leaves it out.
        /// </summary>
        public abstract bool SearchFromSWAddin(string[] folderPath, string keyword, string propertyName, string columnpropName, bool isAcending, int count, bool notflg = false);
    }
}
