/*
 * Drives the form through FormRun: command-line path, filter and date arguments, the rules that
 * enable the buttons, collection, cancel and silent start, system menu commands, and settings kept
 * in the current user's registry. Tests that check startup write registry values before building
 * the form. Values the form saves at close are read after the using block, because Dispose closes
 * the form. Collection tests pump until a dialog or a status text shows the work has reached the
 * expected point.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class FormTests
    {
        /// <summary>
        /// Full key name with hive, as Registry.GetValue and SetValue need; the form keeps its MRU
        /// path, window position and RestoreLogLevel here.
        /// </summary>
        const string AppKey = @"HKEY_CURRENT_USER\SOFTWARE\JalleTro Inc\Log Collector";

        [Fact]
        public void ACommandLinePathAndFilterShowAsThePathAndTheChecks()
        {
            using (FormRun run = new FormRun("/tmp/given.zip", "/f:5000000"))
            {
                Assert.Equal("/tmp/given.zip", run.Get<TextBox>("textBoxPackagePath").Text);
                // The filter argument sets which of the four category items start checked; with
                // two checked and a path given, Collect is enabled.
                Assert.Equal(new[] { true, false, true, false }, run.Checks);
                Assert.Equal("Log Collector", run.Form.Text);
                Assert.True(run.Get<Button>("buttonCollect").Enabled);
            }
        }

        [Fact]
        public void CollectingIntoAMissingFolderShowsTheInvalidPathTextAndStartsNothing()
        {
            // The subfolder "missing" is never made, so Collect stops at the path check: only the
            // status text changes, Cancel stays disabled and no dialog opens.
            using (FormRun run = new FormRun(Path.Combine(EngineRun.NewFolder(), "missing", "p.zip"), "/f:8000000"))
            {
                run.Click("buttonCollect");
                Assert.Equal("The folder of the package does not exist.", run.Status);
                Assert.False(run.Get<Button>("buttonCancel").Enabled);
                Assert.Empty(run.Dialogs);
            }
        }

        [Fact]
        public void CollectingMakesThePackageAndEndsFinished()
        {
            string path = Path.Combine(EngineRun.NewFolder(), "window.zip");
            using (FormRun run = new FormRun(path, "/f:8000000"))
            {
                run.Click("buttonCollect");
                // Collect is disabled at once while the collection runs, before any dialog
                // appears.
                Assert.False(run.Get<Button>("buttonCollect").Enabled);
                // The first dialog is the completion message; FormRun answers it and the status,
                // the file, the buttons and the saved MRU path are then checked.
                Assert.True(run.WaitFor(() => run.Dialogs.Count > 0));
                Assert.Equal("Collection finished.", run.Status);
                Assert.True(File.Exists(path));
                Assert.True(run.Get<Button>("buttonCollect").Enabled);
                Assert.False(run.Get<Button>("buttonCancel").Enabled);
                Assert.Equal(path, Registry.GetValue(AppKey, "MRU", null));

                // The package now exists, so a second Collect asks to overwrite it; FormRun
                // answers No, so nothing starts and Cancel stays disabled.
                run.Click("buttonCollect");
                Assert.Equal(new[] { "Log Collector", "Confirm Save As" }, run.Dialogs);
                Assert.False(run.Get<Button>("buttonCancel").Enabled);
            }
        }

        [Fact]
        public void SelectAllAndClearAllSetTheChecksAndTheButtons()
        {
            using (FormRun run = new FormRun("/tmp/p.zip", "/f:1000000"))
            {
                run.Click("buttonSelectAll");
                Assert.Equal(new[] { true, true, true, true }, run.Checks);
                Assert.False(run.Get<Button>("buttonSelectAll").Enabled);
                Assert.True(run.Get<Button>("buttonClearAll").Enabled);

                run.Click("buttonClearAll");
                Assert.Equal(new[] { false, false, false, false }, run.Checks);
                Assert.True(run.Get<Button>("buttonSelectAll").Enabled);
                Assert.False(run.Get<Button>("buttonClearAll").Enabled);
                // No category checked disables Collect even though a path is given.
                Assert.False(run.Get<Button>("buttonCollect").Enabled);
            }
        }

        [Fact]
        public void CollectNeedsAPathAndACategory()
        {
            using (FormRun run = new FormRun("/tmp/p.zip", "/f:0"))
            {
                Assert.False(run.Get<Button>("buttonCollect").Enabled);
                run.Get<CheckedListBox>("checkedListBox").SetItemChecked(3, true);
                // The test calls UpdateBtns itself after checking item 3. Clearing the path then
                // disables Collect with no call and no pump, so the text change updates the
                // buttons at once.
                run.Call("UpdateBtns");
                Assert.True(run.Get<Button>("buttonCollect").Enabled);
                run.Get<TextBox>("textBoxPackagePath").Text = "";
                Assert.False(run.Get<Button>("buttonCollect").Enabled);
            }
        }

        [Fact]
        public void AFutureStartDateGoesBackToToday()
        {
            // The start date is given as yyyy-MM-dd, three days back, and the picker shows it.
            using (FormRun run = new FormRun("/tmp/p.zip", "/d:" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd")))
            {
                DateTimePicker picker = run.Get<DateTimePicker>("dateTimePicker");
                Assert.Equal(DateTime.Today.AddDays(-3), picker.Value.Date);
                picker.Value = DateTime.Today.AddDays(2);
                // A date two days ahead comes back as today at midnight, since the whole Value,
                // time included, is compared with DateTime.Today.
                Assert.Equal(DateTime.Today, picker.Value);
            }
        }

        [Fact]
        public void CleanupPathDropsDoubledSeparatorsAndSpacesBeforeThem()
        {
            using (FormRun run = new FormRun())
            {
                // Three backslashes become one, and the two spaces before a separator go along
                // with the doubled separator after them.
                Assert.Equal(@"C:\logs\a.zip", run.Call("CleanupPath", @"C:\\\logs  \\a.zip"));
                // A space inside a name is kept and forward-slash paths come back as given.
                Assert.Equal("/tmp/a b.zip", run.Call("CleanupPath", "/tmp/a b.zip"));
                // The leading double backslash of a network path is kept, while the later doubled
                // separator and the space before one are removed.
                Assert.Equal(@"\\server\share\a.zip", run.Call("CleanupPath", @"\\server\\share \a.zip"));
            }
        }

        [Fact]
        public void CancelStopsTheCollectionAndClosingAsksWhileCollecting()
        {
            // The large log makes the collection last long enough to be caught while running;
            // finally deletes it even when an assertion fails.
            string big = EngineRun.WriteLargeWatcherLog();
            string path = Path.Combine(EngineRun.NewFolder(), "cancelled.zip");
            try
            {
                using (FormRun run = new FormRun(path, "/f:1000000"))
                {
                    run.Click("buttonCollect");
                    // The status contains " --> " only while the collection is in progress.
                    Assert.True(run.WaitFor(() => run.Status.Contains(" --> ")));

                    // Closing while collecting asks first; answering No keeps the form open, and
                    // that prompt is the only dialog so far.
                    run.Answer = DialogResult.No;
                    run.Form.Close();
                    run.Pump(300);
                    Assert.False(run.Form.IsDisposed);
                    Assert.Equal(new[] { "Log Collector" }, run.Dialogs);

                    // PerformClick without a pump, so the cancelled status and the enabled Collect
                    // button are seen as set by the click itself.
                    run.Get<Button>("buttonCancel").PerformClick();
                    Assert.Equal("Collection cancelled.", run.Status);
                    Assert.True(run.Get<Button>("buttonCollect").Enabled);
                    // Two seconds of pumping show that no package was left behind and no
                    // completion message followed.
                    run.Pump(2000);
                    Assert.False(File.Exists(path));
                    Assert.Single(run.Dialogs);
                }
            }
            finally
            {
                File.Delete(big);
            }
        }

        [Fact]
        public void ASilentStartCollectsAtOnce()
        {
            string big = EngineRun.WriteLargeWatcherLog();
            string path = Path.Combine(EngineRun.NewFolder(), "silent.zip");
            try
            {
                // Without a window manager the window cannot stay minimized, so the tray is
                // left to the minimizing test.
                using (FormRun run = new FormRun(path, "/f:1", "/s"))
                {
                    // With "/s" the collection has already started when the constructor returns.
                    Assert.True(run.Get<Button>("buttonCancel").Enabled);
                    Assert.Equal("Collecting logs...", run.Get<NotifyIcon>("notifyIcon").Text);

                    Assert.True(run.WaitFor(() => run.Dialogs.Count > 0));
                    Assert.True(File.Exists(path));
                    // When it finishes the window is in the normal state and the tray icon is
                    // hidden again.
                    Assert.Equal(FormWindowState.Normal, run.Form.WindowState);
                    Assert.False(run.Get<NotifyIcon>("notifyIcon").Visible);
                }
            }
            finally
            {
                File.Delete(big);
            }
        }

        /// <summary>
        /// Xvfb has no window manager to minimize the window, so the test takes the step that
        /// Resize takes for a minimized and for a restored window.
        /// </summary>
        [Fact]
        public void MinimizingHidesToTheTrayAndRestoringBringsTheWindowBack()
        {
            using (FormRun run = new FormRun("/tmp/p.zip"))
            {
                run.Call("Minimize", true);
                Assert.True(run.Get<NotifyIcon>("notifyIcon").Visible);
                Assert.False(run.Form.ShowInTaskbar);

                run.Call("Minimize", false);
                Assert.False(run.Get<NotifyIcon>("notifyIcon").Visible);
                Assert.True(run.Form.ShowInTaskbar);
            }
        }

        /// <summary>
        /// Run as administrator is offered only to others (the tests run as root), and Help only
        /// when its file exists.
        /// </summary>
        [Fact]
        public void TheSystemMenuOffersAboutButNeitherRunAsForAnAdministratorNorHelpWithoutItsFile()
        {
            using (FormRun run = new FormRun("/tmp/p.zip"))
            {
                // CheckMenuItem with 0 returns the previous state: 0 means item 256 (About, which
                // the next test opens) is present and unchecked, and -1 means 257 and 259 are
                // absent.
                Assert.Equal(0, run.CheckMenuItem(256, 0));
                Assert.Equal(-1, run.CheckMenuItem(257, 0));
                Assert.Equal(-1, run.CheckMenuItem(259, 0));
            }
        }

        [Fact]
        public void TheAboutCommandShowsTheAboutBox()
        {
            using (FormRun run = new FormRun("/tmp/p.zip"))
            {
                run.SysCommand(256);
                Assert.Equal(new[] { "About Log Collector" }, run.Dialogs);
            }
        }

        [Fact]
        public void TheRestoreLoggingCommandTogglesTheSettingSavedAtClose()
        {
            // A saved value of 1 makes item 258 start checked, so setting it to 8 returns the
            // previous state 8.
            Registry.SetValue(AppKey, "RestoreLogLevel", 1);
            using (FormRun run = new FormRun("/tmp/p.zip"))
            {
                Assert.Equal(8, run.CheckMenuItem(258, 8));
                // Three toggles from on end off. Only the first, which turns it off, opens a
                // message box.
                run.SysCommand(258);
                Assert.Equal(0, run.CheckMenuItem(258, 0));
                Assert.Equal(new[] { "Log Collector" }, run.Dialogs);
                run.SysCommand(258);
                run.SysCommand(258);
                Assert.Single(run.Dialogs);
            }
            // The final off state is saved as 0 when Dispose closes the form.
            Assert.Equal(0, Registry.GetValue(AppKey, "RestoreLogLevel", null));

            using (FormRun run = new FormRun("/tmp/p.zip"))
            {
                // The new run reads the saved 0; turning it on opens no dialog and 1 is saved at
                // close.
                Assert.False(run.Get<bool>("m_bRestoreLoggingLevelOnExit"));
                run.SysCommand(258);
                Assert.Empty(run.Dialogs);
            }
            Assert.Equal(1, Registry.GetValue(AppKey, "RestoreLogLevel", null));
        }

        [Fact]
        public void AStartWithoutArgumentsTakesTheSavedPlaceAndPathAndClosingSavesThePlace()
        {
            // Written before the form is built, so a start with no arguments takes the saved
            // position and MRU path.
            Registry.SetValue(AppKey, "X", 10);
            Registry.SetValue(AppKey, "Y", 20);
            Registry.SetValue(AppKey, "MRU", "/tmp/last.zip");
            using (FormRun run = new FormRun())
            {
                Assert.Equal(new System.Drawing.Point(10, 20), run.Form.Location);
                Assert.Equal("/tmp/last.zip", run.Get<TextBox>("textBoxPackagePath").Text);
                // The pump lets the move be handled; the new position is saved at close and
                // checked after the using block.
                run.Form.Location = new System.Drawing.Point(30, 40);
                run.Pump(100);
            }
            Assert.Equal(30, Registry.GetValue(AppKey, "X", null));
            Assert.Equal(40, Registry.GetValue(AppKey, "Y", null));
        }
    }
}
