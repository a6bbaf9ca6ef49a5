using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Diagnostics;

namespace TelvoFen
{   
    /// <summary>   
    /// Form GUI for TelvoFen.
    /// </summary>
    public partial class TelvoFen : Form, SyleTra.ICallback

    {
        #region Private Member Variables.

        // SystemMenu IDs.
        private const int m_AboutID = 256;
        /// <summary>
        /// Custom system menu IDs stay below 0xF000 so they cannot clash with the system's SC_
        /// commands.
        /// </summary>
        private const int m_RunAsID = 257;
        private const int m_RestoreLogID = 258;
        private const int m_HelpID = 259;

        ResourceManager m_ResourceManager = new ResourceManager("TelvoFen.TelvoFenLang", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Cached delegates marshal engine callbacks onto the UI thread.
        /// </summary>
        private delegate void SetCompletionCallback(string strResult, uint uiResult);
        private SetCompletionCallback m_SetCompletionDelegate;

        private delegate void SetProgressCallback(string strStatus);        
        private SetProgressCallback m_SetProgressDelegate;

        SyleTra.ISyleTra m_iEngine;

        readonly string m_initFilePath;
        uint m_initFilter;
        readonly DateTime m_initDT;
        bool m_bSilent;

        /// <summary>
        /// Lower-cased path last picked in the save dialog, or empty when none.
        /// </summary>
        string m_strBrowsedFile = "";
        bool m_bRestoreLoggingLevelOnExit;
        /// <summary>
        /// Limits the restore warning to once per run.
        /// </summary>
        bool m_bRestoreWarned = false;
        /// <summary>
        /// Warning tips, and the system menu bitmaps, made once and reused each time the window
        /// handle and its system menu are recreated.
        /// </summary>
        ToolTip m_ToolTip;
        IntPtr m_hShieldBitmap, m_hShieldSelectedBitmap, m_hAboutBitmap;

        #endregion

        #region Functions.

        /// <summary>
        /// Form constructor.
        /// </summary>
        /// <param name="strFile">Package file. If empty, last MRU one will be used. Otherwise, it's from command line argument.</param>
        /// <param name="nFilter">Category filter. If UINT_MAX, then default filter by SyleTra will be used.</param>
        /// <param name="dtFilter">Filtering start time. If min value, then the engine start time will be initially used for GUI.</param>       
        public TelvoFen(ref string strFile, uint nFilter, ref DateTime dtFilter, bool bSilent)
        {
            InitializeComponent();
            m_ToolTip = new ToolTip(components);
            helpProvider.HelpNamespace = HelpFileFullPath;    
            // Layout direction follows the UI culture, for both the form and the picker.
            dateTimePicker.RightToLeft = this.RightToLeft = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
            dateTimePicker.RightToLeftLayout = this.RightToLeftLayout = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

            //Load resources from appropriate directories.
            Text = GetString("IDS_APP_TITLE");
            labelPackagePath.Text = GetString("IDS_PACKAGE_NAME");
            buttonBrowse.Text = GetString("IDS_BROWSE");
            labelColItems.Text = GetString("IDS_COLLECTION_ITEMS");            
            labelStartTime.Text = GetString("IDS_START_TIME");
            buttonSelectAll.Text = GetString("IDS_SELECT_ALL");
            buttonClearAll.Text = GetString("IDS_CLEAR_ALL");
            buttonCollect.Text = GetString("IDS_COLLECT");
            buttonCancel.Text = GetString("IDS_CANCEL");
            notifyIcon.Text = Text;
            notifyIcon.BalloonTipTitle = Text;
            notifyIcon.BalloonTipText = GetString("IDS_BALLOON_TEXT");

            // Position textBoxPackagePath left at the middle between labelPackagePath and buttonBrowse.
            // Use border gap between textBoxPackagePath and buttonBrowse. 
            int nGap = buttonBrowse.Left - textBoxPackagePath.Right;
            // Keeps the box's existing gap to the Browse button and uses the same gap after the
            // label. Example: Browse at 300, box right 290 and label right 80 give gap 10, box
            // left 90 and width 200.
            textBoxPackagePath.Left = labelPackagePath.Right + nGap;
            textBoxPackagePath.Width = (buttonBrowse.Left - nGap) - textBoxPackagePath.Left;            

            // The item order must match the bit order under FilterMaskBase, because the item index
            // picks the filter bit both when loading and when collecting.
            checkedListBox.Items.AddRange(new object[] {                                                                           
                GetString("IDS_CATEGORY_APP"),
                GetString("IDS_CATEGORY_DRV"),
                GetString("IDS_CATEGORY_DEV"),
                GetString("IDS_CATEGORY_SYS")});
            
            // Kept for Load, where the engine exists to resolve the sentinel values.
            m_initFilePath = strFile;
            m_initFilter = nFilter;
            m_initDT = dtFilter;
            m_bSilent = bSilent;
        }

        /// <summary>
        /// Engine callback method.
        /// </summary>
        /// <param name="strSrc">File being progressed.</param>
        /// <param name="strDest">Destination. Empty if it is not collection.</param>
        public void OnProgress(string strSrc, string strDest)
        {
            Console.WriteLine("OnProgress - from {0} to {1})", strSrc, strDest);
            SetProgress(strSrc + " --> " + strDest);
        }

        /// <summary>
        /// Engine callback method.
        /// </summary>
        /// <param name="strPackagePath">Output package path.</param>
        /// <param name="uiCollected">Valided 32-bit collection flag.</param>
        public void OnCompletion(string strPackagePath, uint uiCollected)
        {
            SetCompletion(strPackagePath, uiCollected);
        }

        /// <summary>
        /// Forms initialization after controls are initialized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TelvoFen_Load(object sender, EventArgs e)
        {
            // Mono raises Load again whenever the handle is recreated, as Minimize does by
            // changing ShowInTaskbar; the form and its engine are set up once.
            if (m_SetCompletionDelegate != null)
                return;
            // Set the location of the form.
            try
            {
                // A missing key or value yields 200. A non-numeric value makes Convert throw, and
                // the position falls back to (200, 200).
                int x = Convert.ToInt32(GetRegValue(AppKey, LocationXValueName, 200));
                int y = Convert.ToInt32(GetRegValue(AppKey, LocationYValueName, 200));

                // The location may belongs to old dual-monitor environment.
                // So, put the window to the visible zone in current situation.
                if (x < Screen.PrimaryScreen.WorkingArea.Left)
                    x = Screen.PrimaryScreen.WorkingArea.Left;
                else if (x + Width > Screen.PrimaryScreen.WorkingArea.Right)
                    x = Screen.PrimaryScreen.WorkingArea.Right - Width - 1;

                // A saved position can lie outside the primary screen's working area, so it is
                // clamped back. Example: working area bottom 1040, Height 300, saved y 900 gives y
                // 739.
                if (y < Screen.PrimaryScreen.WorkingArea.Top)
                    y = Screen.PrimaryScreen.WorkingArea.Top;
                else if (y + Height > Screen.PrimaryScreen.WorkingArea.Bottom)
                    y = Screen.PrimaryScreen.WorkingArea.Bottom - Height - 1;
                
                Location = new Point(x, y);
            }
            catch (Exception)
            {
                Location = new Point(200, 200);
            }

            // Get previously-configured settings for restoring logging level on exit.
            try
            {
                // Restoring defaults to on when the value is missing or unreadable.
                m_bRestoreLoggingLevelOnExit = Convert.ToInt32(GetRegValue(AppKey, RestoreLogLevelOnExitValueName, 1)) != 0;
            }
            catch (Exception) 
            {
                m_bRestoreLoggingLevelOnExit = true;
            }

            // Engine communication.
            try
            {
                // Add one separator on the system menu, System & Help, and Check.
                ModifySystemMenu();

                m_SetCompletionDelegate = new SetCompletionCallback(SetCompletion);
                m_SetProgressDelegate = new SetProgressCallback(SetProgress);

                m_iEngine = new SyleTra.CSyleTra();
                m_iEngine.RegisterDelegateProgressCallback(OnProgress);
                m_iEngine.RegisterDelegateCompletionCallback(OnCompletion);

                // Filters from command line.
                try
                {
                    // DateTimePicker.MinimumDateTime means no start time was given. A value below
                    // MinDate (1970) throws when assigned, and the fallback is today.
                    dateTimePicker.Value = m_initDT == DateTimePicker.MinimumDateTime ? m_iEngine.GetStartTime() : m_initDT;
                }
                catch (Exception)
                {
                    dateTimePicker.Value = DateTime.Today;
                }

                // UInt32.MaxValue means no filter was given, so the engine's default is used.
                if (m_initFilter == UInt32.MaxValue)
                {
                    m_initFilter = m_iEngine.GetObjectsToCollect();
                }

                // Only the four bits covered by the items show as checks. Other bits in
                // m_initFilter do not appear in the UI, but silent mode still passes them to the
                // engine.
                uint nFilterMask = FilterMaskBase;
                for (int count = 0; count < checkedListBox.Items.Count; count++)
                {
                    checkedListBox.SetItemChecked(count, (m_initFilter & nFilterMask) != 0);
                    nFilterMask <<= 1;
                }

                // Runs after the check boxes are set, since the button states depend on them.
                EnableCollection(true);

                try
                {
                    // An empty command-line path falls back to the last used path stored under
                    // MRU.
                    textBoxPackagePath.Text = m_initFilePath.Length == 0 ? GetRegValue(AppKey, MRUValueName, "") : m_initFilePath;
                }
                catch (Exception)
                {
                    textBoxPackagePath.Clear();
                }

                textBoxPackagePath.Focus();

                // Silent mode hides the window to the tray and starts collecting at once with the
                // command-line filter.
                if (m_bSilent)
                {
                    WindowState = FormWindowState.Minimized;
                    Minimize(true);
                    Collect();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                MessageBoxEx.Show(this, GetString("IDS_ERR_ENGINE_INIT_FAILURE"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                // Closing here still runs FormClosing, which checks m_iEngine for null before
                // touching it.
                Close();
            }
        }        
        
        /// <summary>
        /// Form system menu modification by menu handle.
        /// </summary>
        private void ModifySystemMenu()
        {
            try
            {
                // FromForm throws NoSystemMenuException when the form has no system menu. The
                // whole modification is then skipped.
                SystemMenu sysMenu = SystemMenu.FromForm(this);

                // Separator
                sysMenu.AppendSeparator();

                // Restore logging on exit check box.
                sysMenu.AppendMenu(m_RestoreLogID, GetString("IDS_RESTORE_LOGGING_LEVEL"));
                sysMenu.CheckMenuItem(m_RestoreLogID, m_bRestoreLoggingLevelOnExit);

                // Separator
                sysMenu.AppendSeparator();

                // The run-as entry is offered only when the process is not already elevated.
                if (!Program.IsRunAsAdmin())
                {                    
                    sysMenu.AppendMenu(m_RunAsID, GetString("IDS_RUNAS_MENU"));
                
                    // Add shield icon with retrieving the 16x16 icon.
                    try
                    {
                        // If the shield bitmaps cannot be obtained, the entry stays without an
                        // icon.
                        if (m_hShieldBitmap == IntPtr.Zero)
                        {
                            using (Bitmap bitmap = StockIcon.GetBitmapSource(StockIconIdentifier.Shield, StockIconOptions.Small))
                            using (Bitmap selected = StockIcon.GetBitmapSource(StockIconIdentifier.Shield, StockIconOptions.Small | StockIconOptions.Selected))
                            {
                                m_hShieldSelectedBitmap = selected.GetHbitmap();
                                m_hShieldBitmap = bitmap.GetHbitmap();
                            }
                        }
                        sysMenu.SetMenuItemBitmaps(m_RunAsID, m_hShieldBitmap, m_hShieldSelectedBitmap);
                    }
                    catch (Exception) { }
                }

                // Make sure .chm file is under executing directory before help is called.
                if (File.Exists(helpProvider.HelpNamespace))
                {
                    // Help is offered only when the .chm file chosen by HelpFileFullPath exists.
                    sysMenu.AppendMenu(m_HelpID, GetString("IDS_HELP_MENU"));
                }
                
                sysMenu.AppendMenu(m_AboutID, GetString("IDS_ABOUT_MENU"));

                if (m_hAboutBitmap == IntPtr.Zero)
                {
                    using (Icon sysIcon = new Icon(this.Icon, 16, 16))
                    using (Bitmap bitmap = sysIcon.ToBitmap())
                    {
                        m_hAboutBitmap = bitmap.GetHbitmap();
                    }
                }
                sysMenu.SetMenuItemBitmaps(m_AboutID, m_hAboutBitmap,
                                                      m_hAboutBitmap); // Check bitmap
            }
            catch (NoSystemMenuException) { }            
        }        

        /// <summary>
        /// Form Closing handling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TelvoFen_FormClosing(object sender, FormClosingEventArgs e)
        {           
            // m_iEngine is null when engine start-up failed before it was created.
            if (m_iEngine != null)
            {
                // Check if it is in progress.
                if (buttonCancel.Enabled)
                {
                    // buttonCancel is enabled only while a collection runs (see EnableCollection),
                    // so it serves as the in-progress flag.
                    if (ConfirmClosing())
                    {
                        CancelCollection();
                    }
                    else
                    {
                        // Declining the prompt keeps the form open and saves no settings.
                        e.Cancel = true;
                        return;
                    }
                }

                // Restoring or not level?
                if (!m_bRestoreLoggingLevelOnExit)
                {
                    // Called only when the user turned restoring off, and always before Cleanup.
                    m_iEngine.KeepLoggingChange();
                }

                // Everything clear with releasing resources.
                m_iEngine.Cleanup();
            }

            // Saving states in registry key and value. 
            Registry.SetValue(AppKey, RestoreLogLevelOnExitValueName, m_bRestoreLoggingLevelOnExit, RegistryValueKind.DWord);
            // Settings are written on every close, including after an engine start-up failure.
            Registry.SetValue(AppKey, LocationXValueName, Location.X, RegistryValueKind.DWord);
            Registry.SetValue(AppKey, LocationYValueName, Location.Y, RegistryValueKind.DWord);            
        }
                
        private void buttonCollect_Click(object sender, EventArgs e)
        {
            Collect();
        }        

        /// <summary>
        /// Pop-up a tool tip near active to control.
        /// </summary>
        /// <param name="control">Control to which the tip is pointed and displayed.</param>
        /// <param name="strID">Resource ID of what will be displayed.</param>
        private void ShowToolTip(Control control, string strID)
        {
            string toolTip = GetString(strID);
            toolStripStatusLabel.Text = toolTip;
            // One ToolTip, made with the form, serves every call. The tip shows for 2000 ms, and its
            // text also goes to the status bar.
            m_ToolTip.SetToolTip(control, toolTip);
            m_ToolTip.Show(toolTip, control, 2000);
        }

        /// <summary>
        /// To collect logs. Need to check more used for confirmation while collection.
        /// </summary>
        private void Collect()
        {
            // Reset status window.
            StatusText = null;

            string strFilePath = CleanupPath(textBoxPackagePath.Text);
            // Writing back fires TextChanged, which clears the status and refreshes the Collect
            // button.
            textBoxPackagePath.Text = strFilePath;

            uint collectionFilter = 0;
            if (m_bSilent)
            {
                // Silent mode dispatching by the command line argument.
                collectionFilter = m_initFilter;
                // Only the first collection uses the command-line filter. Later ones read the
                // check boxes.
                m_bSilent = false; // Valid only for the initial time.
            }
            else
            {
                foreach (int index in checkedListBox.CheckedIndices)
                {
                    // Each index is distinct, so adding the shifted bits is the same as OR-ing
                    // them.
                    collectionFilter += FilterMaskBase << index;
                }
            }
            
            // Collection start.
            try
            {
                // Input file name check.
                try
                {
                    // The thrown message is a resource ID, which ShowToolTip resolves through
                    // GetString.
                    if (!Directory.Exists(Path.GetDirectoryName(strFilePath)))
                        throw new Exception("IDS_ERR_INVALID_PATH");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);

                    // Stop executing and focus into file textbox and prompt warning bubble.
                    WindowState = FormWindowState.Normal;
                    textBoxPackagePath.SelectAll();
                    textBoxPackagePath.Focus();
                    ShowToolTip(textBoxPackagePath, ex.Message);
                    return;
                }

                // File overwrite confirm if needed.
                if (strFilePath.ToLower() != m_strBrowsedFile)
                {
                    // A path picked through the save dialog skips this prompt, since that dialog
                    // already dealt with an existing file. Both sides are lower-cased, so the
                    // match ignores case.
                    if (File.Exists(strFilePath))
                    {
                        WindowState = FormWindowState.Normal;
                        if (DialogResult.Yes != MessageBoxEx.Show(this, string.Format(GetString("IDS_CONFIRM_OVERWRITE"), Path.GetFileName(strFilePath)),
                                                            GetString("IDS_CONFIRM_OVERWRITE_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                        {
                            return;
                        }
                    }
                }
                // Cleared after every attempt that gets this far, so a later collection to the
                // same path asks again.
                m_strBrowsedFile = "";

                // The path becomes the MRU entry before the engine is called, whether or not
                // collection starts.
                Registry.SetValue(AppKey, MRUValueName, strFilePath);

                // The filter and start time must be set before Collect, which reads them.
                m_iEngine.SetObjectsToCollect(collectionFilter);
                m_iEngine.SetStartTime(dateTimePicker.Value);

                if (m_iEngine.Collect(strFilePath))
                {
                    notifyIcon.Text = GetString("IDS_COLLECTING");
                    EnableCollection(false);
                }
                else
                {  
                    // StatusText takes a resource ID, not display text.
                    StatusText = "IDS_COLLECTION_FAILED";
                }          
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                // Here the raw exception message is shown, not a resource string.
                toolStripStatusLabel.Text = ex.Message;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            CancelCollection();
        }

        private void CancelCollection()
        {
            buttonCancel.Enabled = false;
            m_iEngine.CancelCollection();
            EnableCollection(true);
            StatusText = "IDS_COLLECTION_CANCELLED";
        }

        private void textBoxPackagePath_TextChanged(object sender, EventArgs e)
        {
            StatusText = null;
            buttonCollect.Enabled = ShouldEnableCollectBtn;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            StatusText = null;
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Title = GetString("IDS_FILE_DIALOG_TITLE");
            saveFileDlg.Filter = GetString("IDS_FILE_DIALOG_FILTER");

            if (textBoxPackagePath.TextLength > 0)
            {
                // Pre-fills the dialog from the current path, so it opens at that folder and name.
                saveFileDlg.InitialDirectory = Path.GetDirectoryName(textBoxPackagePath.Text);
                saveFileDlg.FileName = Path.GetFileName(textBoxPackagePath.Text);
            }

            if( saveFileDlg.ShowDialog() == DialogResult.OK)
            {                                
                textBoxPackagePath.Text = saveFileDlg.FileName;
                // Lower-cased to match the case-insensitive comparison in Collect.
                m_strBrowsedFile = saveFileDlg.FileName.ToLower();
            }
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            EnableSelections(true);
        }

        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            EnableSelections(false);
        }

        private void EnableSelections(bool bEnable)
        {
            StatusText = null;
            for (int count = 0; count < checkedListBox.Items.Count; count++)
            {
                checkedListBox.SetItemChecked(count, bEnable);
            }
            UpdateBtns();   
        }
        
        private void checkedListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateBtns();            
        }

        private void checkedListBox_DoubleClick(object sender, EventArgs e)
        {
            UpdateBtns();
        }

        private void UpdateBtns()
        {
            buttonCollect.Enabled = ShouldEnableCollectBtn;
            buttonSelectAll.Enabled = !AllSelected;
            buttonClearAll.Enabled = checkedListBox.CheckedIndices.Count > 0;
        }

        private bool ConfirmClosing()
        {
            return MessageBoxEx.Show(this, GetString("IDS_CLOSE_WARNING"), Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WindowMessages.wmSysCommand)
            {
                switch (m.WParam.ToInt32())
                {
                    case m_AboutID:
                        TelvoFenAbout telvoFenAbout = new TelvoFenAbout(ref m_ResourceManager);
                        telvoFenAbout.ShowDialog(this);
                        break;
                    case m_RunAsID:
                        // A running collection is cancelled only after the user confirms.
                        // Declining leaves both the collection and this instance running.
                        if (buttonCancel.Enabled)
                        {
                            if (!ConfirmClosing())
                                break;

                            CancelCollection();
                        }

                        // If RunAsAdmin throws, this instance stays open and nothing is reported.
                        try
                        {
                            Program.RunAsAdmin(null);
                            Close();
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case m_RestoreLogID:
                        m_bRestoreLoggingLevelOnExit = !m_bRestoreLoggingLevelOnExit;
                        SystemMenu.FromForm(this).CheckMenuItem(m_RestoreLogID, m_bRestoreLoggingLevelOnExit);

                        // Warn to restore only once while running.
                        if (!m_bRestoreLoggingLevelOnExit && !m_bRestoreWarned)
                        {
                            // The warning appears at most once per run, and only when restoring is
                            // turned off.
                            m_bRestoreWarned = true;
                            MessageBoxEx.Show(this, GetString("IDS_RESTORE_TBDLOGGING"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        break;

                    case m_HelpID:
                        Help.ShowHelp(this, helpProvider.HelpNamespace);
                        break;
                }
            }
            
            // Every message is passed on, custom IDs included, so standard system commands keep
            // working.
            base.WndProc(ref m);
        }

        /// <summary>
        /// GUI update when collection is finished. 
        /// </summary>
        /// <param name="strResult">Output package path.</param>
        /// <param name="uiResult">Validated collection flag.</param>
        private void SetCompletion(string strResult, uint uiResult)
        {
            // Engine callbacks may arrive on a worker thread. Invoke is synchronous, so the engine
            // thread waits until the UI has been updated.
            if (labelPackagePath.InvokeRequired)
            {
                this.Invoke(m_SetCompletionDelegate, new object[] { strResult, uiResult });
            }
            else
            {
                Console.WriteLine("OnCompletion(strPackagePath = {0}, uiCollected = {1:X})", strResult, uiResult);

                StatusText = uiResult == 0 ? "IDS_COLLECTION_FAILED" : "IDS_COLLECTION_FINISHED";
                // Setting WindowState fires Resize, which brings the form back from the tray.
                this.WindowState = FormWindowState.Normal; // In case when notify icon hides GUI.
                notifyIcon.Text = Text;
                EnableCollection(true);

                // The modal prompt runs inside the Invoke call, so the calling engine thread stays
                // blocked until the prompt is dismissed.
                CompletedPrompt(strResult, uiResult);
            }
        }

        /// <summary>
        /// GUI update with current status of collection.
        /// </summary>
        /// <param name="strStatus">Current file status.</param>
        private void SetProgress(string strStatus)
        {
            if (labelPackagePath.InvokeRequired)
            {
                this.Invoke(m_SetProgressDelegate, new object[] { strStatus });
            }
            else
            {
                toolStripStatusLabel.Text = strStatus;
            }
        }

        /// <summary>
        /// Enables and disables controls while collection process starts and ends.
        /// </summary>
        /// <param name="bEnable">Enable or disable the controls.</param>
        private void EnableCollection(bool bEnable)
        {
            labelPackagePath.Enabled = bEnable;
            textBoxPackagePath.Enabled = bEnable;
            buttonBrowse.Enabled = bEnable;
            labelColItems.Enabled = bEnable;
            checkedListBox.Enabled = bEnable;
            labelStartTime.Enabled = bEnable;
            dateTimePicker.Enabled = bEnable;
            // Select All and Clear All reflect the current checks whenever collection is
            // re-enabled.
            buttonSelectAll.Enabled = bEnable && !AllSelected;
            buttonClearAll.Enabled = bEnable && (checkedListBox.CheckedIndices.Count > 0);
            buttonCollect.Enabled = bEnable && ShouldEnableCollectBtn;
            buttonCancel.Enabled = !bEnable;
        }

        /// <summary>
        /// Shows a dialog showing completion infomation.
        /// </summary>
        /// <param name="strResult">Output package path.</param>
        /// <param name="uiResult">Validated collection flag.</param>
        private void CompletedPrompt(string strResult, uint uiResult)
        {
            try
            {
                if (DialogResult.Yes == MessageBoxEx.Show(this, string.Format(GetString((uiResult != 0) ? "IDS_SUCCESS_INFO" : "IDS_FAIL_INFO"), Path.GetFileName(strResult)),
                                            Text, MessageBoxButtons.YesNo,
                                            (uiResult != 0) ? MessageBoxIcon.Information : MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button1))
                {
                    Process process = new Process();
                    // On success Explorer opens with the package selected. Otherwise strResult
                    // itself is started through the shell.
                    if (uiResult != 0)
                    {
                        // If the collection is successful, open Explorer with selecting the created package.
                        process.StartInfo.FileName = "explorer.exe";
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.Arguments = "/select," + strResult;
                    }
                    else
                    {
                        // If the collection has been failed, open directory directly.
                        process.StartInfo.FileName = strResult;
                    }
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                // A failure to show the prompt or start the process is only logged.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return;
            }
        }

        /// <summary>
        /// Sets status text with resource id while processing is running.
        /// </summary>
        private string StatusText
        {
            // Null clears the label. Any other value is a resource ID.
            set { toolStripStatusLabel.Text = (value == null) ? "" : GetString(value); }
        }

        /// <summary>
        /// Returns true if path string length is not 0 and at least one item is checked.
        /// </summary>
        private bool ShouldEnableCollectBtn
        {
            get 
            {
                return (textBoxPackagePath.TextLength > 0) && (checkedListBox.CheckedIndices.Count > 0); 
            }
        }

        /// <summary>
        /// Returns true all categories are checked.
        /// </summary>
        private bool AllSelected
        {
            get { return checkedListBox.CheckedIndices.Count == checkedListBox.Items.Count; }
        }

        /// <summary>
        /// Returns the string value of the string id.
        /// </summary>
        /// <param name="strId">String which is used in resource files.</param>
        private string GetString(string strId)
        {
            // ResourceManager returns null for an unknown ID.
            return m_ResourceManager.GetString(strId);
        }
        
        /// <summary>
        /// Minimum value of check mask; Application, Driver, Device and System take successive bits from here.
        /// </summary>
        private uint FilterMaskBase
        {
            // Items take successive bits from here, in the order they were added to
            // checkedListBox. Index 0 is 0x1000000 and index 3 is 0x8000000, so checking items 0
            // and 2 gives 0x5000000.
            get { return SyleTra.CSyleTraDefines.cSWCatApp; }
        }

        private string AppKey
        {
            get { return @"HKEY_CURRENT_USER\SOFTWARE\JalleTro Inc\Log Collector"; }
        }

        private string MRUValueName
        {
            get { return "MRU"; }
        }

        private string LocationXValueName
        {
            get { return "X"; }
        }

        private string LocationYValueName
        {
            get { return "Y"; }
        }

        private string RestoreLogLevelOnExitValueName
        {
            get { return "RestoreLogLevel"; }
        }

        /// <summary>
        /// File path of context-help.
        /// </summary>
        private string HelpFileFullPath
        {
            get
            {
                string currentPath = Path.GetDirectoryName(Application.ExecutablePath);
                string fileName = "Log Collector Online Help.chm";
                // Looks in a culture subfolder first, for example <exe dir>\fr\Log Collector
                // Online Help.chm, then falls back to the executable folder.
                string localizedPath = Path.Combine(currentPath, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
                localizedPath = Path.Combine(localizedPath, fileName);

                if (File.Exists(localizedPath))
                    return localizedPath;

                // Default execution directory.
                return Path.Combine(currentPath, fileName);
            }
        }

        /// <summary>
        /// Minimize this Form to system tray.
        /// </summary>
        private void TelvoFen_Resize(object sender, EventArgs e)
        {
            // Resize fires for every size change. Minimize returns early when the tray state
            // already matches, so the handle is not recreated and menu items are not re-added on
            // each resize.
            Minimize(WindowState == FormWindowState.Minimized);
        }

        /// <summary>
        /// Handling visibility of window and tray with minimizing.
        /// </summary>
        private void Minimize(bool bMin)
        {
            // To avoid Form's bouncy movement.
            if (notifyIcon.Visible == bMin)
                return;

            // Changing ShowInTaskbar recreates the window handle, which brings back the default
            // system menu. That is why the custom items are appended again on restore.
            ShowInTaskbar = !bMin;
            notifyIcon.Visible = bMin;

            if (bMin)
            {
                notifyIcon.ShowBalloonTip(500);
            }
            else
            {
                // Append About and Help items after restoring window.
                ModifySystemMenu();
            }
        }

        /// <summary>
        /// Removing unwanted spaces and slashes. 
        /// </summary>
        private string CleanupPath(string strPath)
        {
            // Each replacement repeats until no match is left. Example: "C:\\\logs \a.zip" becomes
            // "C:\logs\a.zip". The leading double backslash of a network path stays.
            bool bNetworkPath = strPath.StartsWith("\\\\");
            strPath = ReplaceString(strPath, "\\\\", "\\");
            strPath = ReplaceString(strPath, " \\", "\\");
            return bNetworkPath ? "\\" + strPath : strPath;
        }

        /// <summary>
        /// Replace strings of target one with new one.
        /// </summary>
        private string ReplaceString(string str, string strOld, string strNew)
        {
            // The loop ends only because strNew does not contain strOld, so each pass shortens the
            // string.
            while (str.Contains(strOld))
            {
                str = str.Replace(strOld, strNew);
            }
            return str;
        }

        /// <summary>
        /// Double-click on notified icon, restore the window.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Setting start time for filtering. Future time is not allowed.
        /// </summary>
        private void dateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            StatusText = null;
            // Future dates are reset to today; any time during today counts as today. That
            // assignment fires this handler again, and the second pass passes the check.
            if (dateTimePicker.Value.Date > DateTime.Today)
            {
                ShowToolTip(dateTimePicker, "IDS_FUTURE_DATE");
                dateTimePicker.Value = DateTime.Today;
            }
        }

        /// <summary>
        /// Get the specified registry value and return default.
        /// </summary>
        /// <param name="key">Registry key to read.</param>
        /// <param name="value">Registry value to read.</param>
        /// <param name="defValue">Default value to return if value or key doesn't exist.</param>
        /// <returns>Value read from registry, or default value if value or key doesn't exist.</returns>
        private string GetRegValue(string key, string value, object defValue)
        {
            try
            {
                // Registry.GetValue returns null when the key is missing and defValue when only
                // the value is missing. Read errors also fall back to defValue.
                var result = Registry.GetValue(key, value, defValue);
                if (result != null)
                    return result.ToString();
            }
            catch (Exception) {}

            // A null default gives an empty string.
            return defValue == null ? "" : defValue.ToString();
        }

        #endregion        
    }
}
