using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using SquirrelsWPFControls;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for RecordingProgressWindow.xaml. Shows the recorder's progress, then
    /// lets the user choose where the finished recording goes.
    /// </summary>
    public partial class RecordingProgressWindow : Window
    {
        #region Variables
        internal RecordingProgressModel progressModel = new RecordingProgressModel();
        private bool AllowToClose = false;
        private List<string> AuxiliaryFiles = new List<string>();
        private string SaveFolder = null;
        #endregion
        #region Constructors
        public RecordingProgressWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            this.DataContext = progressModel;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// A recording not yet saved is lost when the user closes the window, so the user is
        /// asked first. ForceClose and quitting skip the question.
        /// </summary>
        private void RecordingProgressWindow_Closing(object sender, CancelEventArgs e)
        {
            if (AllowToClose || MainWindow.IsReflectorClosing)
            {
                return;
            }
            bool? answer = new MessageWindow("The recording has not been saved yet. Close anyway?", "", "Yes", "No") { Owner = this }.ShowDialog();
            if (answer != true)
            {
                e.Cancel = true;
            }
        }
        #endregion
        #region Methods
        internal void ForceClose()
        {
            AllowToClose = true;
            this.Close();
        }
        /// <summary>
        /// Files that belong with the recording go into the folder the recording is saved to,
        /// now or once it is chosen.
        /// </summary>
        internal void SaveAuxiliaryFiles(string[] paths)
        {
            if (paths == null)
            {
                return;
            }
            AuxiliaryFiles.AddRange(paths);
            MoveAuxiliaryFiles();
        }
        /// <summary>
        /// Asks where to save the recording the recorder wrote to path, and moves it there.
        /// </summary>
        internal void SaveFile(string path, string extension)
        {
            ProgressText.Text = "Saving recording...";
            extension = extension.TrimStart('.');
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = extension;
            dlg.FileName = App.APPNAME + " Recording " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + "." + extension;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            dlg.OverwritePrompt = true;
            dlg.Title = "Save Recording";
            dlg.Filter = extension.ToUpper() + " File (." + extension + ")|*." + extension;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                Logger.P("[UX] [RCRD] Recording not saved, it stays at " + path);
                return;
            }
            if (MoveFile(path, dlg.FileName))
            {
                AllowToClose = true;
                SaveFolder = Path.GetDirectoryName(dlg.FileName);
                MoveAuxiliaryFiles();
            }
        }
        private void MoveAuxiliaryFiles()
        {
            if (SaveFolder == null)
            {
                return;
            }
            foreach (string auxiliaryFile in AuxiliaryFiles)
            {
                MoveFile(auxiliaryFile, Path.Combine(SaveFolder, Path.GetFileName(auxiliaryFile)));
            }
            AuxiliaryFiles.Clear();
        }
        private bool MoveFile(string sourcePath, string destinationPath)
        {
            try
            {
                // The save dialog already asked before an existing file is replaced.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
                File.Move(sourcePath, destinationPath);
                Logger.P("[UX] [RCRD] Saved " + destinationPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.P("[UX] [RCRD] Unable to save " + sourcePath + " to " + destinationPath + ". Exception: " + ex.Message);
                new MessageWindow("Unable to save " + destinationPath + ". The file is still at " + sourcePath) { Owner = this }.ShowDialog();
                return false;
            }
        }
        #endregion
    }
}
