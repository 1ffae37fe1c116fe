using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObmeLix.Common;
using Xunit;

namespace ObmeLix.Tests
{
    /// <summary>
    /// The SOLIDWORKS plug-in on an assembly in a temp folder that references a part and a file
    /// that is gone, read and rewritten through the Document Manager.
    /// </summary>
    public class SolidWorksDocumentTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string assembly, part;

        public SolidWorksDocumentTests()
        {
            part = Write(Path.Combine(folder, "old", "bracket.SLDPRT"), string.Empty);
            assembly = Write(Path.Combine(folder, "frame.SLDASM"), "<property name=\"Title\">Frame</property>" +
                "<configuration name=\"Default\"><property name=\"Cost\">12</property></configuration>" +
                "<reference path=\"" + part + "\" /><reference path=\"" + Path.Combine(folder, "gone.SLDPRT") + "\" />");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<document>" + content + "</document>");
            return path;
        }

        [Fact]
        public void GetReferencesLeavesTheBrokenReferenceOut()
        {
            Assert.True(new TLLibSWSearch().GetReferences(assembly, out List<string> references));
            Assert.Equal(new[] { part }, references);
        }

        [Fact]
        public void GetCustomPropertiesReadsTheDocumentThenItsConfigurations()
        {
            Assert.True(new TLLibSWSearch().GetCustomProperties(assembly, out List<StringPair> properties));
            Assert.Equal(new[] { "Title=Frame", "Cost=12" }, properties.Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void ReplaceReferencePathRewritesTheReferenceAndKeepsTheTime()
        {
            var moved = Write(Path.Combine(folder, "new", "bracket.SLDPRT"), string.Empty);
            var time = new DateTime(2020, 1, 2, 3, 4, 5);
            File.SetLastWriteTime(assembly, time);
            Assert.True(new TLLibSWReplace().ReplaceReferencePath(assembly, new[] { new StringPair(part, moved) }, true, out string errorref));
            Assert.Equal(time, File.GetLastWriteTime(assembly));
            // The file at the replaced path is deleted once the reference leaves it.
            Assert.False(File.Exists(part));
            Assert.True(new TLLibSWSearch().GetReferences(assembly, out List<string> references));
            Assert.Equal(new[] { moved }, references);
        }

        [Fact]
        public void ReplaceReferencePathReportsAReplacementThatIsNotThere()
        {
            var before = File.ReadAllBytes(assembly);
            var missing = Path.Combine(folder, "new", "bracket.SLDPRT");
            Assert.False(new TLLibSWReplace().ReplaceReferencePath(assembly, new[] { new StringPair(part, missing) }, true, out string errorref));
            Assert.Equal(missing, errorref);
            Assert.Equal(before, File.ReadAllBytes(assembly));
            // The part stays while the unchanged document still references it.
            Assert.True(File.Exists(part));
        }
    }
}
