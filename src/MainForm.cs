/*
 * Main window that checks for Java, lets the user pick a ROM folder, and drives the deodex run.
 * The Start button validates the folder and then hands the work to a BackgroundWorker. On that
 * worker, DeOdexMain clears the working folder, decodes boot.oat, and then processes system apps,
 * private apps, framework apps and boot framework apps, in that order. Each app goes through
 * DeOdexer, its result is logged, and its working subfolder is removed. Log lines reach the list
 * box through Invoke, so worker code can call UpdateUILog. The shared ROM_PATH is set only by the
 * Browse button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorlaTec
{
    public partial class MainForm : Form
    {
        #region UI Controls declaration

        private IContainer components;
        private Label label1;
        private Label label_Java_Status;
        private Label label2;
        private Label label_Rom_Path;
        private Button button_Browse_RomPath;
        private FolderBrowserDialog romPathBrowserDialog;
        private Button button_Start_DeOdex;
        private BackgroundWorker backgroundDeOdexWorker;
        private ListBox logListBox;
        private PictureBox pictureBox1;

        #endregion

        #region Constants and Global Vars

        /// <summary>
        /// Empty until a folder is picked. RomFolderIsValid treats empty as invalid and shows no
        /// message.
        /// </summary>
        private String ROM_PATH = String.Empty;

        #endregion

        #region "Public & UI Controls Methods

        public MainForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it writes to the status label and the
            // buttons. It runs `java -version` synchronously, so the form only appears after that
            // process exits.
            CheckJava();
        }

        private void button_Browse_RomPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fldBrowse = new FolderBrowserDialog();
            if (fldBrowse.ShowDialog() == DialogResult.OK)
            {
                ROM_PATH = fldBrowse.SelectedPath;
                label_Rom_Path.Text = ROM_PATH;
            }
        }

        /// <summary>
        /// Disabling both buttons before RunWorkerAsync keeps a second click from starting the
        /// worker while it is busy, which would throw an InvalidOperationException.
        /// </summary>
        private void button_Start_DeOdex_Click(object sender, EventArgs e)
        {
            if (RomFolderIsValid())
            {
                EnableControls(false);
                backgroundDeOdexWorker.RunWorkerAsync();
            }
        }

        private void backgroundDeOdexWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. An exception thrown here is not lost: it reaches
            // RunWorkerCompleted as e.Error.
            DeOdexMain();
        }

        private void backgroundDeOdexWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, including when DoWork threw, so the buttons
        /// come back and the working folder is removed in every case; an error that ended DoWork
        /// is logged and shown as the last line of the list.
        /// </summary>
        private void backgroundDeOdexWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EnableControls(true);
            if (e.Error != null)
            {
                Logger.LogException(e.Error.Message, e.Error.StackTrace);
                UpdateUILog("Deodexing Failed - " + e.Error.Message);
            }
            CleanWorkingDirectory(true);
            Logger.WriteLog();
        }

        #endregion

        #region Private Methods

        private void ShowErrorMessage(String Message, String Title)
        {
            MessageBox.Show(Message, Title,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void UpdateUILog(String logEntry)
        {
            // Invoke blocks the calling worker thread until the UI thread has added the line.
            // Setting TopIndex to the last index keeps the newest entry in view. When called from
            // the UI thread, as RomFolderIsValid does, the delegate runs directly.
            logListBox.Invoke(new Action(() =>
            {
                logListBox.Items.Add(logEntry);
                logListBox.TopIndex = logListBox.Items.Count - 1;
            }));
            // Each entry is also passed to Logger, including the empty separator lines.
            Logger.Log(logEntry);
        }

        private void EnableControls(Boolean status)
        {
            button_Browse_RomPath.Enabled = status;
            button_Start_DeOdex.Enabled = status;
        }

        /// <summary>
        /// A folder that does not exist returns false with no message. For example, "D:\My Rom"
        /// fails the space check before any folder test and shows the spaces error. The framework
        /// folder and framework\arm\boot.oat are required. The app and priv-app folders are
        /// optional and are only logged when present.
        /// </summary>
        private Boolean RomFolderIsValid()
        {
            Boolean isRomOK = false;

            if (!String.IsNullOrEmpty(ROM_PATH))
            {
                DirectoryInfo diRomFolder = new DirectoryInfo(ROM_PATH);
                if (diRomFolder.Exists)
                {
                    DirectoryInfo diApp = new DirectoryInfo(ROM_PATH + "\\app");
                    DirectoryInfo diPrivApp = new DirectoryInfo(ROM_PATH + "\\priv-app");
                    DirectoryInfo diFramework = new DirectoryInfo(ROM_PATH + "\\framework");
                    FileInfo fiBootOat = new FileInfo(ROM_PATH + "\\framework\\arm\\boot.oat");
                    if (!ToolPaths.TOOLS_PATH.Contains(" ") && !ROM_PATH.Contains(" "))
                    {
                        if (diFramework.Exists && fiBootOat.Exists)
                        {
                            UpdateUILog("Framework Folder Exists");
                            UpdateUILog("boot.oat Exists");
                            if (diApp.Exists) { UpdateUILog("App Folder Exists"); }
                            if (diPrivApp.Exists) { UpdateUILog("Priv-App Folder Exists"); }
                            isRomOK = true;
                        }
                        else
                        {
                            ShowErrorMessage("Framework folder and boot.oat not found", "Invalid Directory");
                        }
                    }
                    else
                    {
                        ShowErrorMessage("App folder and Rom folder should not have spaces", "Invalid Directory");
                    }
                }
            }

            return isRomOK;
        }

        private void CheckJava()
        {
            if (JarRunner.CheckJava())
            {
                label_Java_Status.ForeColor = Color.Green;
                label_Java_Status.Text = "OK";
                // When Java fails, both buttons stay disabled for the rest of the session, because
                // nothing else calls CheckJava.
                EnableControls(true);
            }
            else
            {
                label_Java_Status.ForeColor = Color.Red;
                label_Java_Status.Text = "FAILED";
                EnableControls(false);
            }
        }
        
        /// <summary>
        /// With isExit false the folder is deleted and then recreated empty, ready for a run. With
        /// true it is only deleted. A failure, such as a locked file, is logged and not rethrown,
        /// so the run goes on with whatever is left in the folder.
        /// </summary>
        private static void CleanWorkingDirectory(Boolean isExit)
        {
            DirectoryInfo diWorking = new DirectoryInfo(ToolPaths.WORKING_PATH);
            try
            {
                if (diWorking.Exists) { diWorking.Delete(true); }
                if (!isExit) { diWorking.Create(); }
            }
            catch (Exception ex) 
            { 
                Logger.LogException(ex.Message, ex.StackTrace);
            }            
        }

        private void DeOdexMain()
        {
            UpdateUILog("Deodexing Started");
            // Starting from an empty working folder keeps files from an earlier run from counting
            // as output of this one.
            CleanWorkingDirectory(false);

            // Decoding boot.oat has to come first because JarRunner.Oat2Dex requires the decoded
            // boot odex folder. If decoding fails, no app is processed, yet "Deodexing Completed"
            // is still logged.
            if (DecodeBootOat())
            {
                DeodexSystemApps();
                DeOdexPrivateApps();
                DeOdexFrameworkApps();
                DeOdexBootFrameworkApps();
            }
            // An empty string shows as a blank line, separating the summary from the per-app
            // lines.
            UpdateUILog(String.Empty); 
            UpdateUILog("Deodexing Completed");
        }

        private Boolean DecodeBootOat()
        {
            Boolean success = false;
            UpdateUILog("Extracting Boot.oat");
            FileInfo fiBootOat = new FileInfo(ROM_PATH + "\\framework\\arm\\boot.oat");
            if (fiBootOat.Exists)
            {
                // JarRunner.DecodeBootOat works on ToolPaths.BOOT_OAT_PATH, not on the ROM file,
                // so it finds input only if this copy placed a file there.
                Boolean isCopySuccess = FileOperations.CopyBootOat(fiBootOat);
                if (isCopySuccess)
                {
                    UpdateUILog("Copying Boot.oat to Working Directory - SUCCESS");
                    success = JarRunner.DecodeBootOat();
                }                
            }

            if (success) { UpdateUILog("Boot.oat Extraction Complete"); }
            else { UpdateUILog("Boot.oat Extraction Failed"); }

            return success;
        }

        private void DeodexSystemApps()
        {
            DirectoryInfo diApp = new DirectoryInfo(ROM_PATH + "\\app");
            List<DirectoryInfo> BeforeAppList = FileOperations.GetAllApps(diApp);
            DeodexApps(BeforeAppList, "System");
        }

        private void DeOdexPrivateApps()
        {
            DirectoryInfo diApp = new DirectoryInfo(ROM_PATH + "\\priv-app");
            List<DirectoryInfo> BeforeAppList = FileOperations.GetAllApps(diApp);
            DeodexApps(BeforeAppList, "Private");
        }

        private void DeOdexFrameworkApps()
        {
            DirectoryInfo diFramework = new DirectoryInfo(ROM_PATH + "\\framework");
            List<FileInfo[]> BeforeFrameworkApplist = FileOperations.GetAllFrameworkApps(diFramework);

            // The header lines and the count are written only when at least one framework app was
            // found.
            if (BeforeFrameworkApplist.Count > 0)
            {
                UpdateUILog(String.Empty);
                UpdateUILog(String.Format("Odexed Framework Apps Count: {0}", BeforeFrameworkApplist.Count));
                UpdateUILog("Deodexing Framework Apps");
                UpdateUILog(String.Empty);

                DeodexFrameworkApp(BeforeFrameworkApplist);
            }
        }

        private void DeOdexBootFrameworkApps()
        {
            DirectoryInfo diFramework = new DirectoryInfo(ROM_PATH + "\\framework");
            List<FileInfo[]> BeforeFrameworkApplist = FileOperations.GetAllBootFrameworkApps(diFramework);

            if (BeforeFrameworkApplist.Count > 0)
            {
                UpdateUILog(String.Empty);
                UpdateUILog(String.Format("Odexed Boot Framework Apps Count: {0}", BeforeFrameworkApplist.Count));
                UpdateUILog("Deodexing Boot Framework Apps");
                UpdateUILog(String.Empty);

                DeodexBootFrameworkApp(BeforeFrameworkApplist);

                // Runs only when boot framework apps were found. It uses the
                // framework-classes2.dex produced by the boot decode.
                DeodexClasses2();
            }
        }

        /// <summary>
        /// AppNumber counts from 1, so the third of twelve apps logs as "3 of 12 - Browser -
        /// SUCCESS". An error code of 0 means success; any other code is turned into text by
        /// DeOdexer.GetDeodexMessage.
        /// </summary>
        private void DeodexApps(List<DirectoryInfo> AppList, String AppTypeLabel)
        {
            int AppNumber = 1;
            String FailedMessage = String.Empty;
            if (AppList.Count > 0)
            {
                UpdateUILog(String.Empty);
                UpdateUILog(String.Format("Odexed {0} Apps Count: {1}", AppTypeLabel, AppList.Count));
                UpdateUILog(String.Format("Deodexing {0} Apps", AppTypeLabel));
                UpdateUILog(String.Empty);
                foreach (DirectoryInfo d in AppList)
                {
                    int errorCode = DeOdexer.DeodexApp(d);
                    if (errorCode == 0)
                    {
                        UpdateUILog(String.Format("{0} of {1} - {2} - SUCCESS", AppNumber, AppList.Count, d.Name));
                    }
                    else
                    {
                        FailedMessage = DeOdexer.GetDeodexMessage(errorCode);
                        UpdateUILog(String.Format("{0} of {1} - {2} - FAILED - {3}", AppNumber, AppList.Count, d.Name, FailedMessage));
                    }

                    AppNumber++;

                    // Runs after every app, whether it succeeded or failed. The folder name is the
                    // key, so each app's working subfolder is gone before the next app starts.
                    FileOperations.CleanWorkingFolderAppDirectory(d.Name);
                }
            }
        }

        private void DeodexFrameworkApp(List<FileInfo[]> FrameworkApps)
        {
            int AppNumber = 1;
            String FailedMessage = String.Empty;
            foreach (FileInfo[] fi in FrameworkApps)
            {
                // Drops the last four characters as the extension. For example, "services.jar"
                // becomes "services", the name used for the log line and for cleanup.
                String defApkName = fi[0].Name.Substring(0, fi[0].Name.Length - 4);                
                int errorCode = DeOdexer.DeodexFrameworkApp(fi);
                if (errorCode == 0)
                {
                    UpdateUILog(String.Format("{0} of {1} - {2} - SUCCESS", AppNumber, FrameworkApps.Count, defApkName));
                }
                else
                {
                    FailedMessage = DeOdexer.GetDeodexMessage(errorCode);
                    UpdateUILog(String.Format("{0} of {1} - {2} - FAILED - {3}", AppNumber, FrameworkApps.Count, defApkName, FailedMessage));
                }

                AppNumber++;

                FileOperations.CleanWorkingFolderAppDirectory(defApkName);
            }
        }

        private void DeodexBootFrameworkApp(List<FileInfo[]> FrameworkApps)
        {
            int AppNumber = 1;
            foreach (FileInfo[] fi in FrameworkApps)
            {
                // The first file in each array supplies the display and cleanup name, the same way
                // as for framework apps.
                String defApkName = fi[0].Name.Substring(0, fi[0].Name.Length - 4);                
                int errorCode = DeOdexer.DeodexBootFrameworkApp(fi);
                if (errorCode == 0)
                {
                    UpdateUILog(String.Format("{0} of {1} - {2} - SUCCESS", AppNumber, FrameworkApps.Count, defApkName));
                }
                else
                {
                    String FailedMessage = DeOdexer.GetDeodexMessage(errorCode);
                    UpdateUILog(String.Format("{0} of {1} - {2} - FAILED - {3}", AppNumber, FrameworkApps.Count, defApkName, FailedMessage));
                }

                AppNumber++;

                FileOperations.CleanWorkingFolderAppDirectory(defApkName);
            }
        }

        private void DeodexClasses2()
        {
            // Both files must exist: the framework-classes2.dex from the decoded boot output and
            // the ROM's framework.jar. If either is missing, nothing is logged or cleaned.
            FileInfo fiClasses2Dex = new FileInfo(ToolPaths.BOOT_OAT_DEX_PATH + "\\framework-classes2.dex");
            FileInfo fiFramework = new FileInfo(ROM_PATH + "\\framework\\framework.jar");
            if (fiClasses2Dex.Exists && fiFramework.Exists)
            {
                // The jar comes first, so the name derived below is "framework", the working
                // subfolder to clean.
                FileInfo[] fiApp = new FileInfo[] { fiFramework, fiClasses2Dex };
                String defApkName = fiApp[0].Name.Substring(0, fiApp[0].Name.Length - 4);                
                int errorCode = DeOdexer.DeodexClasses2(fiApp);
                if (errorCode == 0)
                {
                    UpdateUILog("Deodexing Classes2 - SUCCESS");
                }
                else
                {
                    String FailedMessage = DeOdexer.GetDeodexMessage(errorCode);
                    UpdateUILog(String.Format("Deodexing Classes2 - FAILED - {0}", FailedMessage));
                }

                FileOperations.CleanWorkingFolderAppDirectory(defApkName);
                // Called only after the classes2 step has run, whatever its result, and only when
                // both input files existed.
                FileOperations.DeleteBootOat(new DirectoryInfo(ROM_PATH + "\\framework"));
            }            
        }
        #endregion
    }
}
