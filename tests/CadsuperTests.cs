/*
 * Tests the reference reader TLLibCSSearch and the replacer TLLibCSReplace. Each test gets a new
 * temporary folder, which Dispose deletes. The folder holds a document whose lines are the
 * referenced paths and whose write time is fixed to Saved, so the replace tests can tell whether
 * the time was put back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObmeLix.Common;
using Xunit;

namespace ObmeLix.Tests
{
    // The converter CvFx22Fx.exe (its stand-in) sits next to TLLibCommon.dll, in Const.InstallDir.
    public class CadsuperTests : IDisposable
    {
        private const string Part = @"C:\CAD\Parts\Bracket A.CSP";
        private const string Sheet = @"C:\CAD\Sheets\Frame.CST";
        private static readonly DateTime Saved = new DateTime(2020, 1, 2, 3, 4, 6);
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string doc;

        public CadsuperTests()
        {
            Directory.CreateDirectory(folder);
            doc = Path.Combine(folder, "Assembly.CSD");
            File.WriteAllLines(doc, new[] { Part, Sheet });
            File.SetLastWriteTime(doc, Saved);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static List<string> References(string path)
        {
            List<string> refs;
            // GetReferences reports success through its return value; the helper asserts that and
            // returns only the list.
            Assert.True(new TLLibCSSearch().GetReferences(path, out refs));
            return refs;
        }

        [Fact]
        public void ListsReferences()
        {
            Assert.Equal(new[] { Part, Sheet }, References(doc));

            List<string> none;
            Assert.False(new TLLibCSSearch().GetReferences(Path.Combine(folder, "Missing.CSD"), out none));
            // A missing file gives false with an empty list; a null list would fail Assert.Empty.
            Assert.Empty(none);
        }

        [Fact]
        public void ReplacesOneReferenceKeepingTheTimestamp()
        {
            string errorref;
            // The old path is matched as a Windows path: letter case and separators do not matter.
            StringPair[] pairs = { new StringPair("c:/cad/parts/bracket a.csp", @"D:\Vault\Bracket B.CSP") };
            // The third argument is true, and with every pair applied the write time must be back
            // at Saved.
            Assert.True(new TLLibCSReplace().ReplaceReferencePath(doc, pairs, true, out errorref));

            Assert.Equal("", errorref);
            Assert.Equal(new[] { @"D:\Vault\Bracket B.CSP", Sheet }, References(doc));
            Assert.Equal(Saved, File.GetLastWriteTime(doc));
        }

        [Fact]
        public void StopsAtTheFirstFailingPair()
        {
            string errorref;
            // An empty new path fails; the pair before it stays written and the timestamp is not restored.
            StringPair[] pairs = { new StringPair(Part, @"D:\Vault\Bracket B.CSP"), new StringPair(Sheet, "") };
            Assert.False(new TLLibCSReplace().ReplaceReferencePath(doc, pairs, true, out errorref));

            // errorref names the old path of the pair that failed; after a success it is empty.
            Assert.Equal(Sheet, errorref);
            Assert.Equal(new[] { @"D:\Vault\Bracket B.CSP", Sheet }, References(doc));
            Assert.NotEqual(Saved, File.GetLastWriteTime(doc));
        }
    }
}
