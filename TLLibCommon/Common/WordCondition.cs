/*
 * Pairs a search keyword with the way its match joins the running result; both values are fixed at
 * construction.
 */
namespace ObmeLix.Common
{
	public class WordCondition
	{
		public string Keyword
		{
			get;
			private set;
		}

		public eCondition Condition
		{
			get;
			private set;
		}

		public WordCondition(string keyword, eCondition condition)
		{
			Keyword = keyword;
			Condition = condition;
		}
	}
}
