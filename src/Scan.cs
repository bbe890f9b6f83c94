/*
 * Lets the user pick a folder and finds duplicate files in it in three stages, each run on its own
 * worker thread while the UI thread polls every 300 ms. Stage one walks the folder, and optionally
 * its subfolders, into a shared static list of File_storage records. Stage two fills in each
 * record's MD5 hex digest, and stage three compares records by digest and file length, storing
 * matches as "|"-delimited index lists. Worker and UI threads share static fields guarded by
 * locker. Each worker clears running to end the UI's polling loop, and clearing allow_run makes
 * every worker return early.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
namespace DuplicateDownloadGallery
{
    public class Scan : Form
    {
        /// <summary>
        /// Set true by the UI thread before each stage and set false by the worker when it
        /// finishes; each UI polling loop exits when it turns false.
        /// </summary>
        private static bool running = true;
        /// <summary>
        /// Shared list of every file found; scan_button_Click replaces it with a new list, so a
        /// list returned earlier by File_info keeps the old records.
        /// </summary>
        private static List<File_storage> FILEZ_ALL = new List<File_storage>();
        /// <summary>
        /// Guards FILEZ_ALL, the counters and the working_file_* fields, which both the worker
        /// threads and the UI thread touch.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Counts folders whose file listing threw and files whose record could not be built during
        /// stage one.
        /// </summary>
        private static int Error_reading = 0;
        private static string working_file_name = "";
        /// <summary>
        /// Index of the file being processed, or one past the last finished file, in stages two and
        /// three; the UI shows it as "n of count" and uses it for progress.
        /// </summary>
        private static int working_file_number = 0;
        /// <summary>
        /// True from Scan_Load until Cancel; because it is static, Scan_Load must set it again for
        /// a new dialog, and workers check it under the lock to stop early.
        /// </summary>
        private static bool allow_run = false;
        /// <summary>
        /// Number of records with at least one match after stage three, shown in dups_setable.
        /// </summary>
        private static int matches = 0;
        /// <summary>
        /// Read in Scan_Load to place the dialog 250 px right of and 200 px below this point.
        /// </summary>
        public Point parent_location = new Point();
        public Scan()
        {
            InitializeComponent();
        }

        #region Components
        //Buttons
        private System.Windows.Forms.Button Cancel_button;
        private System.Windows.Forms.Button scan_button;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        


        #endregion
        private System.Windows.Forms.Label foldername_setable;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox subfolders_checkable;
        /// <summary>
        /// Folder chosen in button1_Click; scan_button is enabled only once an existing folder is
        /// chosen, so scan_button_Click can rely on it being set.
        /// </summary>
        DirectoryInfo directory;
        private System.Windows.Forms.Label File_name_setable;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label file_of_setable;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label time_left_setable;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label time_elapsed_setable;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label stage_setable;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label dups_setable;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Cancel_button = new System.Windows.Forms.Button();
            this.scan_button = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.foldername_setable = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.button1 = new System.Windows.Forms.Button();
            this.subfolders_checkable = new System.Windows.Forms.CheckBox();
            this.File_name_setable = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.file_of_setable = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.time_left_setable = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.time_elapsed_setable = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.stage_setable = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dups_setable = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Cancel_button
            // 
            this.Cancel_button.Location = new System.Drawing.Point(257, 159);
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.Size = new System.Drawing.Size(75, 23);
            this.Cancel_button.TabIndex = 0;
            this.Cancel_button.Text = "Cancel";
            this.Cancel_button.UseVisualStyleBackColor = true;
            this.Cancel_button.Click += new System.EventHandler(this.Cancel_button_Click);
            // 
            // scan_button
            // 
            this.scan_button.Enabled = false;
            this.scan_button.Location = new System.Drawing.Point(171, 159);
            this.scan_button.Name = "scan_button";
            this.scan_button.Size = new System.Drawing.Size(75, 23);
            this.scan_button.TabIndex = 1;
            this.scan_button.Text = "Scan";
            this.scan_button.UseVisualStyleBackColor = true;
            this.scan_button.Click += new System.EventHandler(this.scan_button_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Folder:";
            // 
            // foldername_setable
            // 
            this.foldername_setable.AutoSize = true;
            this.foldername_setable.Location = new System.Drawing.Point(57, 15);
            this.foldername_setable.Name = "foldername_setable";
            this.foldername_setable.Size = new System.Drawing.Size(69, 13);
            this.foldername_setable.TabIndex = 3;
            this.foldername_setable.Text = "Not Selected";
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(277, 10);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(55, 25);
            this.button1.TabIndex = 4;
            this.button1.Text = "Folder";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // subfolders_checkable
            // 
            this.subfolders_checkable.AutoSize = true;
            this.subfolders_checkable.Location = new System.Drawing.Point(15, 163);
            this.subfolders_checkable.Name = "subfolders_checkable";
            this.subfolders_checkable.Size = new System.Drawing.Size(104, 17);
            this.subfolders_checkable.TabIndex = 7;
            this.subfolders_checkable.Text = "Scan Subfolders";
            this.subfolders_checkable.UseVisualStyleBackColor = true;
            // 
            // File_name_setable
            // 
            this.File_name_setable.AutoSize = true;
            this.File_name_setable.Location = new System.Drawing.Point(72, 41);
            this.File_name_setable.Name = "File_name_setable";
            this.File_name_setable.Size = new System.Drawing.Size(0, 13);
            this.File_name_setable.TabIndex = 8;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 120);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(320, 23);
            this.progressBar1.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 104);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Progress";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(23, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "File";
            // 
            // file_of_setable
            // 
            this.file_of_setable.AutoSize = true;
            this.file_of_setable.Location = new System.Drawing.Point(72, 56);
            this.file_of_setable.Name = "file_of_setable";
            this.file_of_setable.Size = new System.Drawing.Size(34, 13);
            this.file_of_setable.TabIndex = 12;
            this.file_of_setable.Text = "0 of 0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 41);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(52, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Filename:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 71);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 13);
            this.label6.TabIndex = 14;
            this.label6.Text = "Time left:";
            // 
            // time_left_setable
            // 
            this.time_left_setable.AutoSize = true;
            this.time_left_setable.Location = new System.Drawing.Point(72, 71);
            this.time_left_setable.Name = "time_left_setable";
            this.time_left_setable.Size = new System.Drawing.Size(0, 13);
            this.time_left_setable.TabIndex = 15;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 86);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(33, 13);
            this.label8.TabIndex = 16;
            this.label8.Text = "Time:";
            // 
            // time_elapsed_setable
            // 
            this.time_elapsed_setable.AutoSize = true;
            this.time_elapsed_setable.Location = new System.Drawing.Point(75, 86);
            this.time_elapsed_setable.Name = "time_elapsed_setable";
            this.time_elapsed_setable.Size = new System.Drawing.Size(0, 13);
            this.time_elapsed_setable.TabIndex = 17;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(254, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Stage:";
            // 
            // stage_setable
            // 
            this.stage_setable.AutoSize = true;
            this.stage_setable.Location = new System.Drawing.Point(297, 104);
            this.stage_setable.Name = "stage_setable";
            this.stage_setable.Size = new System.Drawing.Size(30, 13);
            this.stage_setable.TabIndex = 19;
            this.stage_setable.Text = "0 / 3";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(199, 56);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 13);
            this.label7.TabIndex = 20;
            this.label7.Text = "Duplicates:";
            // 
            // dups_setable
            // 
            this.dups_setable.AutoSize = true;
            this.dups_setable.Location = new System.Drawing.Point(265, 56);
            this.dups_setable.Name = "dups_setable";
            this.dups_setable.Size = new System.Drawing.Size(0, 13);
            this.dups_setable.TabIndex = 21;
            // 
            // Scan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 192);
            this.Controls.Add(this.dups_setable);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.stage_setable);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.time_elapsed_setable);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.time_left_setable);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.file_of_setable);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.File_name_setable);
            this.Controls.Add(this.subfolders_checkable);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.foldername_setable);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.scan_button);
            this.Controls.Add(this.Cancel_button);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Scan";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Scan";
            this.Load += new System.EventHandler(this.Scan_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// On Cancel the dialog returns early and any earlier folder choice stays in place.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.Cancel)
            {
                folderBrowserDialog1.Dispose();
                return;
            }
            else
            {
                directory = new DirectoryInfo(folderBrowserDialog1.SelectedPath);
            }


            if (directory.Exists)
            {
                scan_button.Enabled = true;
                // Long paths are shortened for the label by building the path upward from the
                // chosen folder while it stays within 36 characters, e.g. "Trip" (4) plus parent
                // "Downloads" (9) gives 4+1+9=14, so "Downloads\Trip"; the first parent that would
                // pass 36 is replaced by "...\" and the walk stops.
                if (directory.FullName.Length > 31)
                {
                    
                    string temp_storage = directory.Name;
                    bool cool = false;
                    DirectoryInfo last_folder_up = new DirectoryInfo(directory.FullName);
                    // Ends when the text has reached 36 characters, when the next parent would not
                    // fit, or when Parent is null at the root.
                    while (temp_storage.Length < 36 && !cool)
                    {
                        last_folder_up = last_folder_up.Parent;
                        if (last_folder_up != null)
                        {
                            if (temp_storage.Length + 1 + last_folder_up.Name.Length > 36)
                            {
                                temp_storage = "...\\" + temp_storage;
                                cool = true;
                            }
                            else
                            {
                                temp_storage = last_folder_up.Name + "\\" + temp_storage;
                            }
                        }
                        else
                        {
                            cool = true;
                        }
                    }
                    last_folder_up = null;
                    foldername_setable.Text = temp_storage;
                }
                else
                {
                    foldername_setable.Text = directory.FullName;
                }

            }

        }

        private void Scan_Load(object sender, EventArgs e)
        {
            // Also re-arms allow_run, since a cancel in an earlier dialog leaves the static field
            // false.
            Location = new Point(parent_location.X + 250, parent_location.Y + 200);
            allow_run = true;
        }

        private void Cancel_button_Click(object sender, EventArgs e)
        {
            // Clearing allow_run makes the running worker return at its next check, and makes the
            // UI polling loop in scan_button_Click exit on its next pass.
            allow_run = false;
            this.Close();
        }
        /// <summary>
        /// Returns the file's MD5 as lowercase hex, or text starting "ERROR: " when the file is
        /// missing or cannot be opened; that error text is stored in the record's md5 in place of a
        /// digest.
        /// </summary>
        string calculate_md5(FileInfo passed_file)
        {

            if (passed_file.Exists)
            {
                FileStream fs;
                try
                {
                    fs = new FileStream(passed_file.FullName, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    return "ERROR: " + e.Message;
                }
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] bytes = md5.ComputeHash(fs);
                fs.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, e.g. 0x0a becomes "0a", so the
                    // 16-byte hash gives 32 characters.
                    sb.Append(bytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
            else
            {
                return "ERROR: NO FILE";
            }

        }
        /// <summary>
        /// Resets the shared state, then runs the three stages in order on the UI thread: start a
        /// worker, then poll with Sleep and DoEvents so the form keeps redrawing and Cancel can
        /// still be clicked.
        /// </summary>
        private void scan_button_Click(object sender, EventArgs e)
        {
            matches = 0;
            working_file_number = 0;
            FILEZ_ALL = null;
            FILEZ_ALL = new List<File_storage>();
            running = true;
            scan_button.Enabled = false;
            button1.Enabled = false;
            DateTime start_time = DateTime.Now;

            Thread search = new Thread(new ParameterizedThreadStart(searcher_helper));
            search.Name = "Scanner";

            // Packs the subfolder flag and the path into one string for the thread, e.g.
            // "1D:\Photos"; searcher_helper strips the first character again.
            String passed_object = "";
            if (subfolders_checkable.Checked)
            {
                passed_object = "1";
            }
            else
            {
                passed_object = "0";
            }
            passed_object += directory.FullName;
            search.Start(passed_object);
            stage_setable.Text = "1 / 3";
            // Stage one shows how many files have been found so far and the most recently added
            // name.
            do
            {
                Thread.Sleep(300);
                System.Windows.Forms.Application.DoEvents();
                lock (locker)
                {
                    file_of_setable.Text = working_file_number + " of " + FILEZ_ALL.Count;
                    // Elapsed time is shown as H:M:S without zero padding, e.g. 0:3:7.
                    time_elapsed_setable.Text = (DateTime.Now - start_time).Hours + ":" + (DateTime.Now - start_time).Minutes + ":" + (DateTime.Now - start_time).Seconds;
                    if (FILEZ_ALL.Count > 0)
                    {
                        File_name_setable.Text = FILEZ_ALL[FILEZ_ALL.Count - 1].filename;
                    }
                }
            } while (running && allow_run);
            File_name_setable.Text = "";
            // Must be set true again before the next worker starts, or the next loop would exit
            // after one pass; after a cancel, allow_run is false, so each later stage's worker
            // returns at its first check and each later loop runs once.
            running = true;
            search = new Thread(new ThreadStart(md5er));
            search.Name = "MD5 calculating";
            search.Start();
            stage_setable.Text = "2 / 3";
            do
            {
                Thread.Sleep(300);
                System.Windows.Forms.Application.DoEvents();
                lock (locker)
                {
                    file_of_setable.Text = working_file_number + " of " + FILEZ_ALL.Count;
                    progressBar1.Minimum = 0;
                    // The bar spans both remaining stages: hashing fills 0..N and comparing fills
                    // N..2N, so with 100 files, hashing file 40 shows 40/200 and comparing file 40
                    // shows 140/200.
                    progressBar1.Maximum = FILEZ_ALL.Count * 2;
                    progressBar1.Value = working_file_number;
                    set_time_left(start_time);
                    progressBar1.Refresh();

                    time_elapsed_setable.Text = (DateTime.Now - start_time).Hours + ":" + (DateTime.Now - start_time).Minutes + ":" + (DateTime.Now - start_time).Seconds;
                    File_name_setable.Text = working_file_name;
                }
            } while (running && allow_run);
            running = true;
            search = new Thread(new ThreadStart(compare_all_tables));
            search.Name = "Compare";
            search.Start();
            stage_setable.Text = "3 / 3";
            do
            {
                Thread.Sleep(300);
                System.Windows.Forms.Application.DoEvents();
                lock (locker)
                {
                    file_of_setable.Text = working_file_number + " of " + FILEZ_ALL.Count;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = FILEZ_ALL.Count * 2;
                    progressBar1.Value = working_file_number + FILEZ_ALL.Count;
                    set_time_left(start_time);
                    progressBar1.Refresh();

                    dups_setable.Text = matches.ToString();

                    time_elapsed_setable.Text = (DateTime.Now - start_time).Hours + ":" + (DateTime.Now - start_time).Minutes + ":" + (DateTime.Now - start_time).Seconds;
                    File_name_setable.Text = working_file_name;
                }
            } while (running && allow_run);
            scan_button.Enabled = true;
            button1.Enabled = true;
            Cancel_button.Text = "Close";
        }
        /// <summary>
        /// Extrapolates linearly as elapsed × remaining / done, e.g. 60 s elapsed, Value 50,
        /// Maximum 200 gives 60×150/50 = 180 s, shown as "0:3:0"; skipped while Value is 0 to avoid
        /// dividing by zero.
        /// </summary>
        void set_time_left(DateTime start_time)
        {
            if (progressBar1.Value > 0)
            {
                TimeSpan time_left = TimeSpan.FromTicks((DateTime.Now - start_time).Ticks * (progressBar1.Maximum - progressBar1.Value) / progressBar1.Value);
                time_left_setable.Text = time_left.Hours + ":" + time_left.Minutes + ":" + time_left.Seconds;
            }
        }


        /// <summary>
        /// Decodes the flag and path, walks the folder, and clears running on every path shown,
        /// even if the folder is gone or the walk throws, so the stage-one loop can end.
        /// </summary>
        void searcher_helper(object passed_object)
        {
            String x = (String)passed_object;
            if (x.Length > 0)
            {
                bool go_deeper;
                if (x[0] == '1')
                {
                    go_deeper = true;
                }
                else
                {
                    go_deeper = false;
                }
                x = x.Remove(0, 1);
                DirectoryInfo directory = new DirectoryInfo(x);
                try
                {
                    if (directory.Exists)
                    {
                        searcher(directory, go_deeper);
                    }
                }
                catch
                {
                }
            }
            running = false;
        }
        /// <summary>
        /// Depth-first walk: subfolders are searched before the current folder's own files are
        /// added, so deeper files come first in the list. An error listing subfolders skips all of
        /// them, and an error listing files counts one read error and adds no files here.
        /// </summary>
        void searcher(DirectoryInfo passed_directory, bool go_deeper)
        {

            if (passed_directory.Exists)
            {
                if (go_deeper)
                {
                    try
                    {
                        DirectoryInfo[] directories = passed_directory.GetDirectories();
                        foreach (DirectoryInfo directory in directories)
                        {
                            searcher(directory, true);
                        }
                    }
                    catch
                    {
                    }

                }
                File_storage fs;
                FileInfo[] passed_directory_files = new FileInfo[0];
                try
                {
                    passed_directory_files = passed_directory.GetFiles();
                }
                catch
                {
                    lock (locker)
                    {
                        Error_reading++;
                    }
                }

                foreach (FileInfo passed_directory_file in passed_directory_files)
                {
                    fs = new File_storage();
                    try
                    {
                        fs.filename = passed_directory_file.FullName;
                        lock (locker)
                        {
                            FILEZ_ALL.Add(fs);
                            if (!allow_run)
                            {
                                // Returns only from this level; each enclosing call goes on to its
                                // remaining subfolders and returns after adding its own next file.
                                return;
                            }
                        }
                    }
                    catch
                    {
                        lock (locker)
                        {
                            Error_reading++;
                            if (!allow_run)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Hashes the list in batches of 10: the records are taken under the lock, hashed outside
        /// it so the UI can read progress during slow files, then stored back. The count is read
        /// once, e.g. 23 files give batches at 0, 10 and 20, and the last batch leaves slots 3 to 9
        /// null, which are skipped.
        /// </summary>
        void md5er()
        {
            int file_count = 0;
           
            lock (locker)
            {
                file_count = FILEZ_ALL.Count;
            }
            for (int a = 0; a < file_count; a += 10)
            {
                File_storage[] passed_data = new File_storage[10];
                lock (locker)
                {
                    for (int z = 0; z < 10; z++)
                    {
                        if (a + z < file_count)
                        {
                            passed_data[z] = FILEZ_ALL[a + z];
                        }
                    }
                    if (!allow_run)
                    {
                        return;
                    }
                }
                for (int z = 0; z < 10; z++)
                {
                    if(passed_data[z]!=null)
                     {
                        lock (locker)
                        {
                            // Keeps the text after the last backslash; with no backslash
                            // LastIndexOf returns -1 and the whole name is kept.
                            working_file_name = passed_data[z].filename.Substring(passed_data[z].filename.LastIndexOf('\\') + 1, passed_data[z].filename.Length - 1 - passed_data[z].filename.LastIndexOf('\\'));
                            working_file_number = z + a;
                            if (!allow_run)
                            {
                                return;
                            }
                        }
                        passed_data[z].md5 = calculate_md5(new FileInfo(passed_data[z].filename));
                        lock (locker)
                        {
                            working_file_name = "";
                            // After the hash the number moves one past this file, so the UI count
                            // shows finished files.
                            working_file_number = z + a + 1;
                            if (!allow_run)
                            {
                                return;
                            }
                        }
                    }
                }
                lock (locker)
                {
                    for (int z = 0; z < 10; z++)
                    {
                        if (a + z < file_count)
                        {
                            // The batch holds the same record objects that were hashed in place,
                            // so this stores them back unchanged apart from their md5.
                            FILEZ_ALL[a + z] = passed_data[z];
                        }
                    }
                    working_file_name = "";
                    if (!allow_run)
                    {
                        return;
                    }
                }
            }
            running = false;
        }

        /// <summary>
        /// Compares every record against every other, holding the lock for one record's whole inner
        /// loop; the UI reads progress between records.
        /// </summary>
        void compare_all_tables()
        {
            int file_count = 0;
            lock(locker)
            {
                file_count = FILEZ_ALL.Count;
            }
            for(int a = 0; a < file_count;a++)
            {
                lock (locker)
                {
                    if (!allow_run)
                    {
                        return;
                    }
                    working_file_name = FILEZ_ALL[a].filename;
                    working_file_number = a;
                    for (int b = 0; b < file_count; b++)
                    {
                        // Skips the record itself and any other entry with the same full name.
                        if (a != b && FILEZ_ALL[a].filename != FILEZ_ALL[b].filename )
                        {
                            //if not already a match
                            if (!FILEZ_ALL[b].matches.Contains("|" + a + "|"))
                            {
                                if (FILEZ_ALL[a].md5 == FILEZ_ALL[b].md5)
                                {

                                    try
                                    {
                                        FileInfo file_a_info = new FileInfo(FILEZ_ALL[a].filename);
                                        FileInfo file_b_info = new FileInfo(FILEZ_ALL[b].filename);
                                        // Equal digests also need equal lengths read from disk; if
                                        // either file can no longer be read, the exception is
                                        // swallowed and the pair is not recorded.
                                        if (file_a_info.Length == file_b_info.Length)
                                        {
                                            FILEZ_ALL[a].matches = FILEZ_ALL[a].matches + b + "|";
                                        }
                                        file_a_info = null;
                                        file_b_info = null;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }else
                            {
                                FILEZ_ALL[a].matches = FILEZ_ALL[a].matches + b + "|";
                            }
                        }
                    }
                    // Counts records, not pairs, so two identical files add 2 to matches.
                    if (FILEZ_ALL[a].matches != "|")
                    {
                        matches++;
                    }
                    working_file_name = "";
                    working_file_number = a + 1;
                }
            }
            running = false;
        }
        /// <summary>
        /// Returns the live shared list itself, including each record's matches string.
        /// </summary>
        public List<File_storage> File_info()
        {
            return FILEZ_ALL;
        }
    }
    /// <summary>
    /// One found file: its full path, its MD5 hex text or error text, and the list indices of its
    /// duplicates.
    /// </summary>
    public class File_storage
    {
        private string int_filename = "";
        private string int_md5 = "";
        /// <summary>
        /// "|" means no matches; compare_all_tables appends "index|" for each duplicate and tests
        /// against "|" to count records.
        /// </summary>
        private string int_matches = "|";
        public string filename
        {
            get
            {
                return int_filename;
            }
            set
            {
                int_filename = value;
            }
        }
        public string md5
        {
            get
            {
                return int_md5;
            }
            set
            {
                int_md5 = value;
            }
        }
        public string matches
        {
            get
            {
                return int_matches;
            }
            set
            {
                int_matches = value;
            }
        }

    }
}
