/*
 * Tests that each write UTF-8 text files into a temporary folder unique to the test instance, then
 * read them back through the native layer. One test diffs two revisions with TLLibCompare and the
 * other reads system properties and index data through Property. xUnit creates a new instance for
 * each test, so the constructor gives every test its own empty folder and Dispose deletes it with
 * its contents.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.Wrapper;
using Xunit;

namespace ObmeLix.Tests
{
    public class NativeTextTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so test instances that run at
        /// the same time never share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "NativeTextTests." + Guid.NewGuid().ToString("N"));

        public NativeTextTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string text, Encoding encoding)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text, encoding);
            return path;
        }

        [Fact]
        public void CompareTwoRevisions()
        {
            // The first revision ends its lines with LF and the second with CRLF, yet the expected
            // equal piece is "alpha" + Environment.NewLine, so line endings are not reported as
            // changes.
            string file1 = Write("rev1.txt", "alpha\nbeta\ngamma\n", new UTF8Encoding(false));
            // The second revision has a byte order mark, which must not show as a change.
            string file2 = Write("rev2.txt", "alpha\r\nxyz\r\ngamma\r\n", new UTF8Encoding(true));

            TLDiffText[] diffs = new TLLibCompare(new UserSettingData(), new SystemSettingData()).Compare(file1, file2);

            // Concatenating all deleted pieces must give exactly "beta", with no newline, so the
            // line break after the changed word counts as equal.
            Assert.Equal("beta", string.Concat(diffs.Where(d => d.Status == DiffStatus.eDelete).Select(d => d.Text)));
            Assert.Equal("xyz", string.Concat(diffs.Where(d => d.Status == DiffStatus.eAdd).Select(d => d.Text)));
            Assert.Equal(DiffStatus.eEqual, diffs[0].Status);
            Assert.Equal("alpha" + Environment.NewLine, diffs[0].Text);
        }

        [Fact]
        public void SystemPropertiesAndIndexData()
        {
            string file = Write("size.txt", "one\ntwo\n", new UTF8Encoding(false));

            var properties = Property.GetSystemPropertiesByName(file, new[] { "System.Size", "System.FileName", "System.Unknown" });
            // "one\ntwo\n" written without a byte order mark is 3 + 1 + 3 + 1 = 8 bytes, returned
            // as the string "8".
            Assert.Equal("8", properties["System.Size"]);
            Assert.Equal("size.txt", properties["System.FileName"]);
            // A name the lookup does not know is left out of the dictionary instead of mapping to
            // an empty value.
            Assert.False(properties.ContainsKey("System.Unknown"));

            var datas = Property.GetIndexDatas(file).ToList();
            Assert.Contains(datas, p => p.Key == "System.Size" && p.Value == "8");
            // The expected date is the local last-write time, formatted with the invariant culture
            // so the separators do not depend on the machine.
            string modified = File.GetLastWriteTime(file).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Contains(datas, p => p.Key == "System.DateModified" && p.Value == modified);
            // The contents come back as one entry per line, in order, and the empty text after the
            // final newline adds no entry.
            Assert.Equal(new[] { "one", "two" }, datas.Where(p => p.Key == "System.Search.Contents").Select(p => p.Value));
        }
    }
}
