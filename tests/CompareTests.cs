/*
 * Checks TLLibCompare's text diff through a subclass that exposes CompareText, built with default
 * user and system settings. The result is a sequence of TLDiffText pieces, each equal, deleted or
 * added, whose texts rebuild both inputs with a newline ending every line.
 */
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Setting;
using Xunit;

namespace ObmeLix.Tests
{
    public class CompareTests
    {
        private class TextCompare : TLLibCompare
        {
            public TextCompare() : base(new UserSettingData(), new SystemSettingData())
            {
            }

            public TLDiffText[] Diff(string text1, string text2)
            {
                return CompareText(text1, text2);
            }
        }

        [Fact]
        public void LineAndCharacterDiff()
        {
            TLDiffText[] diffs = new TextCompare().Diff("alpha\nbeta\ngamma", "alpha\nbeTa\ngamma\ndelta");

            // Both texts are rebuilt from the pieces: old = equal + deleted, new = equal + added.
            Assert.Equal("alpha\nbeta\ngamma\n", string.Concat(diffs.Where(d => d.Status != DiffStatus.eAdd).Select(d => d.Text)));
            Assert.Equal("alpha\nbeTa\ngamma\ndelta\n", string.Concat(diffs.Where(d => d.Status != DiffStatus.eDelete).Select(d => d.Text)));
            // The changed line is refined to single characters; the new line stays whole.
            Assert.Contains(diffs, d => d.Status == DiffStatus.eDelete && d.Text == "t");
            Assert.Contains(diffs, d => d.Status == DiffStatus.eAdd && d.Text == "T");
            Assert.Contains(diffs, d => d.Status == DiffStatus.eAdd && d.Text == "delta\n");
            // The unchanged first line comes first, as one whole equal piece.
            Assert.Equal("alpha\n", diffs[0].Text);
            Assert.Equal(DiffStatus.eEqual, diffs[0].Status);
        }

        [Fact]
        public void ShortChangeBesideAHugeLineStaysWhole()
        {
            // A 600000-character line: the expected result keeps b\n as one deleted piece and the
            // huge line as one added piece.
            string huge = new string('x', 600000);
            TLDiffText[] diffs = new TextCompare().Diff("a\nb\nc", "a\n" + huge + "\nc");
            Assert.Contains(diffs, d => d.Status == DiffStatus.eDelete && d.Text == "b\n");
            Assert.Contains(diffs, d => d.Status == DiffStatus.eAdd && d.Text == huge + "\n");
        }
    }
}
