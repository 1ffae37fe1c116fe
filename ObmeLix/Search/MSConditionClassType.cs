/*
 * Kinds of node in a saved-search condition tree: AND, OR and leaf.
 */
namespace ObmeLix.Search
{
	public enum MSConditionClassType
	{
		eAndCondition,
		eOrCondition,
		eLeafCondition
	}
}
