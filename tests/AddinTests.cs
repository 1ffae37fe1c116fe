/*
 * Drives the add-in through HostForm as its host. Each host test saves the system settings,
 * installs a WinForms synchronization context, shows the host and connects a new SwAddin, then
 * checks the toolbar, task pane, tracked documents or LorvaTo launches that follow. Pump runs the
 * message loop until a condition holds, so work finished while messages run can be awaited. Find
 * looks a control up by name anywhere under a parent. Most tests that show the host close it in a
 * finally block, which disconnects the add-in before the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObmeLix.Common;
using ObmeLix.Interface;
using ObmeLix.Setting;
using SldWorksHost;
using TLSWAddin;
using Xunit;

namespace ObmeLix.Tests
{
    /// <summary>
    /// The SOLIDWORKS add-in in the stand-in host, under Xvfb, on the file-management setup of
    /// MutexTests.
    /// </summary>
    public partial class MutexTests
    {
        /// <summary>
        /// The file the started LorvaTo leaves its arguments in, one per line. Tests delete it
        /// first so that a file from an earlier run cannot satisfy the comparison.
        /// </summary>
        private static readonly string LorvaToArgs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorvaTo.args");

        /// <summary> As SOLIDWORKS loads the add-in: the host form shows and connects it. </summary>
        private HostForm ShowHost(out SwAddin addin)
        {
            // Writes TLSetting.System to Const.SystemSetting before the host exists; if the save
            // fails, the returned message becomes the assertion text.
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out string message), message);
            // The servers' assembly is loaded, as COM would load it, before the add-in creates them.
            Assert.NotNull(typeof(TLServer));
            // With this context on the test thread, posts and awaits from the add-in come back to
            // this thread, where Pump's DoEvents runs them.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new HostForm();
            form.Show();
            addin = new SwAddin();
            // Connect must report success; the connected add-in goes back through out so tests can
            // read OpenDocs and its Enable methods.
            Assert.True(form.Connect(addin));
            return form;
        }

        /// <summary> Runs the form's events until done, for at most 30 seconds. </summary>
        private static bool Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                // DoEvents handles pending messages, timer ticks and posted continuations; the 20
                // ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // done is checked once more after the loop, so a condition that becomes true at the
            // timeout still counts.
            return done();
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Find with searchAllChildren true walks the whole tree. Single throws on no match or
            // on a repeated name, and the cast throws on a different control type.
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void AddinRegistrationWritesAndRemovesTheAddinKeys()
        {
            string[] keys = { @"SOFTWARE\SolidWorks\Addins\{925f63a4-8ae7-4678-a4e0-fa53c54ec8c9}", @"SOFTWARE\CADSUPERWorks\Addins\{925f63a4-8ae7-4678-a4e0-fa53c54ec8c9}" };
            SwAddin.RegisterFunction(typeof(SwAddin));
            foreach (string name in keys)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(name))
                {
                    // GetValue(null) reads the key's default value; equality with the int 1 holds
                    // only if it is stored as a DWORD.
                    Assert.Equal(1, key.GetValue(null));
                    Assert.Equal("SearchManager Pro2 Addin", key.GetValue("Title"));
                }
            }
            SwAddin.UnregisterFunction(typeof(SwAddin));
            // OpenSubKey returns null for a missing key, so neither key may remain after
            // unregistering.
            Assert.All(keys, name => Assert.Null(Registry.LocalMachine.OpenSubKey(name)));
        }

        [Fact]
        public void AddinConnectsToTheHostAndFollowsItsDocuments()
        {
            string part = Path.Combine(folder, "loose.SLDPRT");
            File.WriteAllText(part, "part");
            var form = ShowHost(out SwAddin addin);
            Assert.Equal(new[] { "最新の取得", "チェックアウト", "チェックイン", "チェックアウトの取り消し", "履歴" }, form.Toolbar.Items.Cast<ToolStripItem>().Select(item => item.Text));
            Assert.IsType<TLTaskPanel>(form.TaskPane.Controls.Cast<Control>().Single());

            // Opening a part makes the add-in track the document with a PartEventHandler keyed by
            // it; quitting it must drop that entry.
            var doc = form.App.OpenDoc(part, 1);
            Assert.IsType<PartEventHandler>(addin.OpenDocs[doc]);
            form.App.QuitDoc(part);
            Assert.Empty(addin.OpenDocs);

            // The part is opened again so that closing the host is shown to release a still-open
            // document as well as the command groups, toolbar items and task pane.
            form.App.OpenDoc(part, 1);
            form.Close();
            Assert.Empty(form.App.CommandManager.Groups);
            Assert.Empty(form.Toolbar.Items);
            Assert.Empty(form.TaskPane.Controls);
            Assert.Empty(addin.OpenDocs);
        }

        [Fact]
        public void TaskPaneListsTheRootsFoldersAndFilesWithTheirStatus()
        {
            // One root on server with backup, a subfolder, two files and a check-out of
            // frame.SLDASM through manager give the pane one folder node and two distinct statuses
            // to show.
            AddRoot(server, string.Empty, backup, string.Empty, null);
            Directory.CreateDirectory(Path.Combine(server, "sub"));
            File.WriteAllText(Path.Combine(server, "bracket.SLDPRT"), "v1");
            File.WriteAllText(Path.Combine(server, "frame.SLDASM"), "v1");
            Assert.True(manager.Checkout(Item("frame.SLDASM"), null));
            var form = ShowHost(out SwAddin addin);
            try
            {
                var tree = Find<TreeView>(form.TaskPane, "treeView");
                var list = Find<ListView>(form.TaskPane, "FileListView");
                Assert.True(Pump(() => tree.Nodes.Count == 1));
                Assert.Equal("Design", tree.Nodes[0].Text);
                // The folder menu with no folder selected loads the pane again, in place of what it shows.
                var images = tree.ImageList;
                var properties = Find<ComboBox>(form.TaskPane, "SearchArrangeComboBox").Items;
                int count = properties.Count;
                tree.ContextMenuStrip.Show(tree, 0, 0);
                // A new ImageList on the tree marks that the reload ran; the checks after it
                // require the same single root and the same number of search properties, with
                // nothing added twice.
                Assert.True(Pump(() => tree.ImageList != images));
                tree.ContextMenuStrip.Close();
                Assert.Equal(new[] { "Design" }, tree.Nodes.Cast<TreeNode>().Select(node => node.Text));
                Assert.Equal(count, properties.Count);
                tree.Nodes[0].Expand();
                // Expanding the root lists only the subfolder; files do not become tree nodes.
                Assert.Equal(new[] { "sub" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text));

                tree.SelectedNode = tree.Nodes[0];
                // Only on the share: newer there (blue); checked out by the user (red).
                Assert.True(Pump(() => list.Items.Count == 2 && list.Items.Cast<ListViewItem>().All(item => item.ForeColor != System.Drawing.Color.Black)));
                // Sorting by name makes the checks independent of the list's own order.
                var items = list.Items.Cast<ListViewItem>().OrderBy(item => item.Text).ToArray();
                Assert.Equal(new[] { "bracket.SLDPRT", "frame.SLDASM" }, items.Select(item => item.Text));
                Assert.Equal(System.Drawing.Color.Blue, items[0].ForeColor);
                Assert.Equal(System.Drawing.Color.Red, items[1].ForeColor);

                // The file menu follows the selected file: no working copy to check in, or a check-out to cancel.
                var menu = list.ContextMenuStrip;
                Func<string, bool> enabled = text => menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == text).Enabled;
                items[0].Selected = true;
                menu.Show(list, 0, 0);
                Assert.True(enabled("チェックアウト") && enabled("最新の取得"));
                Assert.False(enabled("チェックイン") || enabled("チェックアウトの取り消し"));
                menu.Close();
                // The first item is deselected before the second is selected, so only frame.SLDASM
                // is selected when the menu opens again.
                items[0].Selected = false;
                items[1].Selected = true;
                menu.Show(list, 0, 0);
                Assert.True(enabled("チェックイン") && enabled("チェックアウトの取り消し"));
                Assert.False(enabled("チェックアウト"));
                menu.Close();
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TaskPaneSearchBoxFindsAnIndexedFile()
        {
            // The pane searches both the share and the work folder of the root.
            IndexRoot(server, local);

            var form = ShowHost(out SwAddin addin);
            try
            {
                Assert.True(Pump(() => Find<TreeView>(form.TaskPane, "treeView").Nodes.Count == 1));
                Find<TextBox>(form.TaskPane, "SearchTextBox").Text = "beta";
                // The search is started by the button. Pump waits for results, and a.txt must be
                // the only one found for beta.
                Find<Button>(form.TaskPane, "AllTextSearchButton").PerformClick();
                var list = Find<ListView>(form.TaskPane, "FileListView");
                Assert.True(Pump(() => list.Items.Count > 0));
                Assert.Equal(new[] { "a.txt" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));

                // Enter in the box searches as the button does.
                Find<Button>(form.TaskPane, "SearchTextBoxClearButton").PerformClick();
                // Clearing empties the list at once, without any pumping.
                Assert.Empty(list.Items);
                var box = Find<TextBox>(form.TaskPane, "SearchTextBox");
                box.Text = "beta";
                // OnKeyPress and OnKeyUp are protected on Control, so reflection raises them as a
                // typed Enter would: the '\r' key press first, then the Return key up.
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
                typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
                Assert.True(Pump(() => list.Items.Count > 0));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ServerLookupCreatesTheServerAgainAfterAFailedCreation()
        {
            Assert.NotNull(typeof(TLServer));
            // Clearing the private static tlServer field leaves no cached server, which is what a
            // failed creation leaves behind; GetTLServer must then create one.
            typeof(SwAddin).GetField("tlServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.NotNull(SwAddin.GetTLServer());
        }

        [Fact]
        public void ToolbarCommandStartsLorvaToForTheActiveDocument()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            string share = Path.Combine(server, "bracket.SLDPRT"), work = Path.Combine(local, "bracket.SLDPRT");
            File.WriteAllText(share, "v1");
            File.Copy(share, work);
            // The same time on both copies, in whole seconds, which every file system keeps.
            var time = new DateTime(2026, 1, 1, 12, 0, 0);
            // With equal times, the share copy is not newer, so opening the file does not lead to
            // the download question that OpeningAFileNewerOnTheShareOffersTheDownload answers.
            File.SetLastWriteTime(share, time);
            File.SetLastWriteTime(work, time);
            File.Delete(LorvaToArgs);
            var form = ShowHost(out SwAddin addin);
            try
            {
                form.App.OpenDoc(work, 1);
                // The open document is not checked out yet: check-out is enabled (1) and
                // cancelling a check-out is not (0).
                Assert.Equal(1, addin.EnableCheckout());
                Assert.Equal(0, addin.EnableCancel());
                form.Toolbar.Items.Cast<ToolStripItem>().Single(item => item.Text == "チェックアウト").PerformClick();
                // The click starts LorvaTo with /Checkout, the host window handle in decimal and
                // the working path, in that order.
                Assert.Equal(new[] { "/Checkout", form.Handle.ToString(), work }, File.ReadAllLines(LorvaToArgs));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void OpeningAFileNewerOnTheShareOffersTheDownload()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            string share = Path.Combine(server, "bracket.SLDPRT"), work = Path.Combine(local, "bracket.SLDPRT");
            File.WriteAllText(work, "v1");
            // The working copy is dated an hour back and the share copy is written afterwards, so
            // the share copy is the newer one.
            File.SetLastWriteTime(work, DateTime.Now.AddHours(-1));
            File.WriteAllText(share, "v2");
            File.Delete(LorvaToArgs);
            var form = ShowHost(out SwAddin addin);
            // Answers the question as the user does: overwrite the working file.
            var answer = new System.Windows.Forms.Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                // Searches every open form for a button named Overwrite; the TaskDialog class
                // names each command-link button after its link. Until the dialog shows, a tick
                // does nothing.
                var button = Application.OpenForms.Cast<Form>().SelectMany(dialog => dialog.Controls.Find("Overwrite", true)).OfType<Button>().FirstOrDefault();
                if (button == null) return;
                // Stopping the timer before the click means the answer is given only once.
                answer.Stop();
                button.PerformClick();
            };
            try
            {
                answer.Start();
                // The question is asked during OpenDoc, in a modal dialog whose message loop still
                // delivers this thread's timer ticks.
                form.App.OpenDoc(work, 1);
                Assert.Equal(new[] { "/AutoDownload", form.Handle.ToString(), work }, File.ReadAllLines(LorvaToArgs));
            }
            finally
            {
                // The timer is disposed even if the dialog never appeared, so it cannot tick into
                // later tests.
                answer.Dispose();
                form.Close();
            }
        }
    }
}
