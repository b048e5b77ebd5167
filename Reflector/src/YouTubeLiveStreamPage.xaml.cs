using System;
using System.IO;
using System.Windows.Controls;
using SquirrelsWPFObjects;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for YouTubeLiveStreamPage.xaml. The stream URL is kept in the API file
    /// and the stream key, which authorizes streaming to the user's channel, in the user
    /// authorization file; MainWindow.ClearYouTubeAuth deletes both.
    /// </summary>
    public partial class YouTubeLiveStreamPage : Page
    {
        #region Constants
        private const string APIFILENAME = "YouTubeAPI.txt";
        private const string USERAUTHFILENAME = "YouTubeUserAuth.txt";
        #endregion
        #region Constructors
        public YouTubeLiveStreamPage()
        {
            InitializeComponent();
            if (File.Exists(GetAPIFilePath()))
            {
                StreamUrlTextBox.Text = File.ReadAllText(GetAPIFilePath());
            }
            if (File.Exists(GetUserAuthFilePath()))
            {
                StreamKeyPasswordBox.Password = File.ReadAllText(GetUserAuthFilePath());
            }
        }
        #endregion
        #region Methods
        internal static string GetAPIFilePath()
        {
            return Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder), APIFILENAME);
        }
        internal static string GetUserAuthFilePath()
        {
            return Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder), USERAUTHFILENAME);
        }
        /// <summary>
        /// Hands the entered stream to MainWindow's live stream data and keeps it for next time.
        /// Returns false when a value is missing.
        /// </summary>
        internal bool ApplyStreamSettings()
        {
            string streamUrl = StreamUrlTextBox.Text.Trim();
            string streamKey = StreamKeyPasswordBox.Password.Trim();
            if (streamUrl.Length == 0 || streamKey.Length == 0)
            {
                return false;
            }
            try
            {
                File.WriteAllText(GetAPIFilePath(), streamUrl);
                File.WriteAllText(GetUserAuthFilePath(), streamKey);
            }
            catch (Exception ex)
            {
                Logger.P("[UX] Unable to keep YouTube stream settings. Exception: " + ex.Message);
            }
            MainWindow.LiveStreamDataInstance.StreamEndpoint = streamUrl;
            MainWindow.LiveStreamDataInstance.StreamName = streamKey;
            return true;
        }
        #endregion
    }
}
