using ObmeLix.Common;
using Xunit;

namespace ObmeLix.Tests
{
    public class WordConditionTests
    {
        [Fact]
        public void PhraseJoinsSpacesWithAndBarsWithOr()
        {
            Assert.Equal(3, ManageWordConditions.CreateWordConditions("bolt　M8|nut", out WordCondition[] words));
            Assert.Equal(new[] { "bolt", "M8", "nut" }, System.Array.ConvertAll(words, w => w.Keyword));
            Assert.Equal(new[] { eCondition.eStart, eCondition.eAnd, eCondition.eOr }, System.Array.ConvertAll(words, w => w.Condition));

            Assert.True(ManageWordConditions.IsContainWord(new[] { "BOLT-m8.sldprt" }, words));
            Assert.False(ManageWordConditions.IsContainWord(new[] { "bolt-m6.sldprt" }, words));
            Assert.True(ManageWordConditions.IsContainWord(new[] { "washer", "Nut.sldprt" }, words));
            Assert.False(ManageWordConditions.IsContainWord(null, words));
        }

        [Fact]
        public void DateKeywordKeepsTypedPrecision()
        {
            ManageWordConditions.CreateWordConditions("2020/1/5 9:30", out WordCondition[] words, true);
            Assert.Equal("2020/01/05 09:30", Assert.Single(words).Keyword);
        }
    }
}
