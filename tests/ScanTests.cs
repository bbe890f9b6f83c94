/*
 * xUnit tests that drive the Scan dialog through its named controls, on a fresh temporary folder
 * of five files: two "abc" files and one empty file at the top, and one of each in a subfolder.
 * Buttons are pressed with PerformClick. Modal waits are answered by WinForms timers, whose ticks
 * run while the dialog or the scan pumps messages. Every scan is guarded by a 10 s timer that
 * presses Cancel. Dispose frees the dialog and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DuplicateDownloadGallery;
using Xunit;

// The dialog keeps its state in static fields, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuplicateDownloadGallery.Tests
{
    public class ScanTests : IDisposable
    {
        /// <summary>
        /// Expected md5 strings for files holding "abc" and for empty files, matched against
        /// File_storage.md5 by content.
        /// </summary>
        private const string abc_md5 = "900150983cd24fb0d6963f7d28e17f72";
        private const string empty_md5 = "d41d8cd98f00b204e9800998ecf8427e";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random folder and its
        /// own dialog.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Scan scan = new Scan();

        public ScanTests()
        {
            // Creating "sub" creates the top folder too, so the file writes below can follow.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "abc");
            File.WriteAllText(Path.Combine(folder, "c.txt"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "d.txt"), "abc");
            File.WriteAllText(Path.Combine(folder, "sub", "e.txt"), "");
        }

        public void Dispose()
        {
            scan.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Looks controls up by their Name, so a renamed control makes the test throw rather than
        /// fail an assertion.
        /// </summary>
        private string text(string control_name)
        {
            return scan.Controls[control_name].Text;
        }

        private void press(string button_name)
        {
            ((System.Windows.Forms.Button)scan.Controls[button_name]).PerformClick();
        }

        // Presses Folder and answers the folder dialog with OK on path (set as its selection), or with Cancel when path is null.
        private void choose_folder(string path)
        {
            // The dialog's folder picker is a private field, read by reflection so its selection
            // can be preset before Folder is pressed.
            System.Windows.Forms.FolderBrowserDialog dialog = (System.Windows.Forms.FolderBrowserDialog)typeof(Scan)
                .GetField("folderBrowserDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scan);
            if (path != null)
            {
                // Presetting SelectedPath makes OK return this path without browsing; on cancel
                // the selection is left as it was.
                dialog.SelectedPath = path;
            }
            using (after(200, () =>
            {
                // The picker is taken to be the last form in Application.OpenForms once the timer
                // fires, 200 ms after Folder opens it.
                System.Windows.Forms.Form folder_dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Last();
                folder_dialog.Controls.OfType<System.Windows.Forms.Button>().Single(button => button.Text == (path == null ? "Cancel" : "OK")).PerformClick();
            }))
            {
                // Pressed inside the using, so the timer is disposed only after the modal picker
                // has returned.
                press("button1");
            }
        }

        // Starts a timer that runs action once, after interval ms, when the dialog's code next handles its messages.
        private System.Windows.Forms.Timer after(int interval, Action action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = interval;
            // Stopping before the action keeps it to one run, even if the action itself pumps
            // messages and a further tick is due.
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
            // Returned so callers can dispose it in a using, which stops it if it never fired.
            return timer;
        }

        private void scan_folder(bool subfolders)
        {
            scan.Show();
            choose_folder(folder);
            ((System.Windows.Forms.CheckBox)scan.Controls["subfolders_checkable"]).Checked = subfolders;
            // The subfolders box is set after choosing the folder, so one dialog can scan the same
            // folder both ways.
            press_scan();
        }

        // Presses Scan; a scan that has not ended after 10 s is cancelled, which closes the dialog and fails the test.
        private void press_scan()
        {
            using (after(10000, () => press("Cancel_button")))
            {
                press("scan_button");
            }
            // Cancel hides the dialog, so a still-visible dialog shows the guard timer never had
            // to fire.
            Assert.True(scan.Visible);
        }

        [Fact]
        public void Open_places_the_dialog_beside_its_parent_with_no_folder()
        {
            scan.parent_location = new Point(10, 20);
            scan.Show();
            // The dialog opens offset by (250, 200) from parent_location: (10, 20) gives (260,
            // 220).
            Assert.Equal(new Point(260, 220), scan.Location);
            Assert.Equal("Not Selected", text("foldername_setable"));
            Assert.False(scan.Controls["scan_button"].Enabled);
        }

        [Fact]
        public void Choose_folder_cancel_keeps_state_and_ok_shows_it()
        {
            scan.Show();
            choose_folder(null);
            Assert.Equal("Not Selected", text("foldername_setable"));
            Assert.False(scan.Controls["scan_button"].Enabled);
            choose_folder(folder);
            Assert.Equal(folder, text("foldername_setable"));
            Assert.True(scan.Controls["scan_button"].Enabled);
        }

        [Fact]
        public void Choose_folder_with_a_long_path_shows_its_tail()
        {
            string tail = Path.Combine(new string('a', 10), new string('b', 10), new string('c', 10));
            Directory.CreateDirectory(Path.Combine(folder, tail));
            scan.Show();
            choose_folder(Path.Combine(folder, tail));
            // Three 10-character folders under the temp path show as "...\" plus only those three
            // names, joined with backslashes.
            Assert.Equal("...\\" + tail.Replace(Path.DirectorySeparatorChar, '\\'), text("foldername_setable"));
        }

        [Fact]
        public void Scan_fills_the_labels_for_the_folder_then_with_subfolders()
        {
            System.Windows.Forms.ProgressBar progress = (System.Windows.Forms.ProgressBar)scan.Controls["progressBar1"];
            scan_folder(false);
            // Without subfolders the scan sees a, b and c; only a and b match, so two duplicates.
            Assert.Equal("3 of 3", text("file_of_setable"));
            Assert.Equal("2", text("dups_setable"));
            // The bar ends at twice the file count: 3 files give 6 here and 5 files give 10 below.
            Assert.Equal(6, progress.Value);
            scan_folder(true);
            Assert.Equal("5 of 5", text("file_of_setable"));
            Assert.Equal("3 / 3", text("stage_setable"));
            // With subfolders a, b and d match and c and e match, so every one of the five files
            // counts as a duplicate.
            Assert.Equal("5", text("dups_setable"));
            Assert.Equal(10, progress.Maximum);
            Assert.Equal(10, progress.Value);
            Assert.Matches(@"^\d+:\d+:\d+$", text("time_elapsed_setable"));
            Assert.Equal("0:0:0", text("time_left_setable"));
            Assert.True(scan.Controls["scan_button"].Enabled);
            Assert.Equal("Close", text("Cancel_button"));

            // Files that can't be read are no duplicates of each other, and the scan goes on past them.
            using (new FileStream(Path.Combine(folder, "a.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            using (new FileStream(Path.Combine(folder, "b.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Both "abc" files are held open with FileShare.None, so the scan can't read them
                // and c is left with no partner: 0 duplicates.
                scan_folder(false);
            }
            Assert.Equal("3 of 3", text("file_of_setable"));
            Assert.Equal("0", text("dups_setable"));

            // A folder that is gone by the time Scan is pressed gives an empty scan.
            choose_folder(Path.Combine(folder, "sub"));
            // Deleted after choosing it but before Scan is pressed, so the label still names a
            // folder that is gone.
            Directory.Delete(Path.Combine(folder, "sub"), true);
            press_scan();
            Assert.Equal("0 of 0", text("file_of_setable"));
        }

        [Fact]
        public void File_info_lists_every_file_with_md5_and_matches()
        {
            scan_folder(true);
            List<File_storage> files = scan.File_info();
            string[] names = files.Select(file => file.filename).ToArray();
            // The listed names are compared as sets against every file on disk, whatever order
            // File_info returns.
            Assert.Equal(Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(name => name), names.OrderBy(name => name));
            string[] contents = names.Select(File.ReadAllText).ToArray();
            for (int i = 0; i < files.Count; i++)
            {
                Assert.Equal(contents[i] == "abc" ? abc_md5 : empty_md5, files[i].md5);
                IEnumerable<int> same = Enumerable.Range(0, files.Count).Where(j => j != i && contents[j] == contents[i]);
                // matches is "|" followed by the index of every other file with the same content,
                // each followed by "|". If a, b and d sit at indices 0, 1 and 3, a gets "|1|3|"
                // and a file with no partner gets just "|".
                Assert.Equal("|" + string.Concat(same.Select(j => j + "|")), files[i].matches);
            }
        }

        [Fact]
        public void Cancel_closes_the_dialog_also_during_a_scan()
        {
            // A separate dialog shows that Cancel with no scan running hides it.
            using (Scan idle = new Scan())
            {
                idle.Show();
                ((System.Windows.Forms.Button)idle.Controls["Cancel_button"]).PerformClick();
                Assert.False(idle.Visible);
            }

            bool pressed_during_scan = false;
            scan.Show();
            choose_folder(folder);
            using (after(100, () =>
            {
                // The button is disabled only while a scan runs, so this records that Cancel
                // really came mid-scan.
                pressed_during_scan = !scan.Controls["scan_button"].Enabled;
                press("Cancel_button");
            }))
            {
                press("scan_button");
            }
            Assert.True(pressed_during_scan);
            Assert.False(scan.Visible);
            // After a cancelled scan no file lists any match.
            Assert.All(scan.File_info(), file => Assert.Equal("|", file.matches));
        }
    }
}
