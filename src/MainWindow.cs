/*
 * Runs a game launcher window. On start it reads the server's version text, then loads the local
 * version and game path from the current user's registry and turns the main button into Download,
 * Update or Play. Download clones the game repository, and Update pulls and hard-resets an
 * existing clone. Both run on a worker thread and send checkout progress back to the UI thread
 * through the Dispatcher. When ChangeProgress sees the last checkout step, it records the path and
 * version in the registry and reruns both checks, which relabels the button. Version,
 * ServerVersion and PathToGame are the shared state these steps read and write.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading.Tasks;
using LibGit2Sharp.Handlers;
using System.Windows.Media;
using Lan.Pages;
using LibGit2Sharp;

namespace Lan
{
    public partial class MainWindow : Window
    {
        public Button[] buttons;
        
        /// <summary>
        /// Local version loaded from the registry; it stays "none" when nothing is recorded there.
        /// </summary>
        public string Version = "none";
        /// <summary>
        /// Stays "Error" unless the version file was read, and CheckLocalGame then offers neither
        /// Download nor Update.
        /// </summary>
        public string ServerVersion = "Error";
        /// <summary>
        /// Parent of the game folder: DirectoryNameGame and Exe are appended by plain
        /// concatenation, so the defaults give C:\Program Files (x86)\HoAERPublic\HeroesOfAER.exe.
        /// </summary>
        public string PathToGame = "C:\\Program Files (x86)";
        public string DirectoryNameGame = @"\HoAERPublic";
        public string Exe = @"\HeroesOfAER.exe";
        public string LinkRepository = "https://github.com/Brasalin/Patch-.git";
        public string LinkVersionFile = "https://raw.githubusercontent.com/Brasalin/Patch-/master/Version.txt";

        public MainWindow()
        {
            InitializeComponent();

            // The server check must come first, because CheckLocalGame compares the local version
            // against ServerVersion.
            CheckServerGame();
            // Called with no argument, so version and path are read from the registry.
            CheckLocalGame();

            // Must be filled before NextPages runs, since NextPages loops over this array.
            buttons = new Button[] { PageMain, PageMap, PageSettings };
            MainFrame.Content = new Main();
            NextPages(PageMain);
        }
        private void Play(object sender, RoutedEventArgs e)
        {
            // A missing executable throws, and the exception text is shown instead.
            try { Process.Start(PathToGame + DirectoryNameGame + Exe); }
            catch (Exception exp) { System.Windows.Forms.MessageBox.Show(exp.ToString()); }
        }
        private void Browse(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowDialog();
                // A cancelled dialog leaves SelectedPath empty, so nothing changes.
                if (dialog.SelectedPath != "")
                {
                    PathLabel.Text = dialog.SelectedPath + DirectoryNameGame;
                    // Only the in-memory path changes here; the registry gets it after an update
                    // or a finished checkout.
                    PathToGame = dialog.SelectedPath;
                    // Any non-null argument only skips the registry read, so Version is kept and
                    // only the folder's existence is checked again.
                    CheckLocalGame(PathToGame + DirectoryNameGame);
                }
            }
        }
        /// <summary>
        /// Pulls into the existing clone at path, then stores PathToGame in the registry; the
        /// version itself is written by ChangeProgress when a checkout reports its last step.
        /// </summary>
        private void Update(string path)
        {
            using (var repo = new Repository(path))
            {
                var options = new PullOptions();
                options.FetchOptions = new FetchOptions();
                // The handler returns credentials with no username or password set.
                options.FetchOptions.CredentialsProvider = new CredentialsHandler((url, usernameFromUrl, types) => new UsernamePasswordCredentials());
                // Pull needs a signature in case it has to write a merge commit.
                Signature signature = new Signature(new Identity("Brasalin", "launcher@mail.example"), DateTimeOffset.Now);
                Commands.Pull(repo, signature, options);
                ChangeRegedit(PathToGame);
            }
        }
        /// <summary>
        /// Runs on a worker thread, so every UI change goes through Dispatcher.Invoke. Each
        /// checkout progress report is forwarded to the UI thread, where ChangeProgress completes
        /// the install at the last step.
        /// </summary>
        private void Download(string path)
        {
            Dispatcher.Invoke(() =>
            {
               
                PathDownloadLabel.Text = "Подготовка к установке...";
            });
            Repository.Clone(LinkRepository, path, new CloneOptions { OnCheckoutProgress = (checkoutPath, completeSteps, totalSteps) => { Dispatcher.Invoke(() => { ChangeProgress(checkoutPath, completeSteps, totalSteps); }); } });
           
        }
        /// <summary>
        /// Hard-resets the working tree to the current HEAD commit, overwriting local changes to
        /// tracked files. Progress reaches ChangeProgress the same way as in Download.
        /// </summary>
        private void Reset(string path)
        {
            using (var repo = new Repository(path))
            {
                Commit commit = repo.Head.Tip;            
                repo.Reset(ResetMode.Hard, commit, new CheckoutOptions() { OnCheckoutProgress = (checkoutPath, completeSteps, totalSteps) => { Dispatcher.Invoke(() => { ChangeProgress(checkoutPath, completeSteps, totalSteps); }); } });
            }
        }
        private void CheckServerGame()
        {
            // When offline, a message is shown and ServerVersion stays "Error".
            if (Internet.OK())
            {
                //C# предложил
                ServicePointManager.Expect100Continue = true;
                // This setting is static, so it applies to every later ServicePointManager request
                // in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //Адрес файла
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(LinkVersionFile);

                // An error status, a timeout or an unreachable host throws here, and ServerVersion
                // then stays "Error".
                try
                {
                    using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse())
                    {
                        if (myHttpWebResponse.StatusCode == HttpStatusCode.OK) //если доступен (код = 200)
                        {
                            //"Получаем" строку (через риадер и стрим) = получаем строку из файла
                            Stream receiveStream = myHttpWebResponse.GetResponseStream();
                            StreamReader readStream = null;
                            // Uses the charset the response declares; without one, StreamReader
                            // falls back to UTF-8 with byte-order-mark detection.
                            if (myHttpWebResponse.CharacterSet == null)
                            {
                                readStream = new StreamReader(receiveStream);
                            }
                            else
                            {
                                readStream = new StreamReader(receiveStream, System.Text.Encoding.GetEncoding(myHttpWebResponse.CharacterSet));
                            }
                            //Таки получаем версию с сервера
                            ServerVersion = readStream.ReadToEnd();
                            readStream.Close();
                        }
                    }
                }
                catch (WebException) { }
            }
            else System.Windows.MessageBox.Show("Нет доступа к интернету!");
        }    
        /// <summary>
        /// Sets the version label and rewires BPlay. For example, with Version "1.0" and
        /// ServerVersion "1.1", an existing folder gives Update and a missing one gives Download.
        /// When both versions are "1.1", the button becomes Play, unless the folder is missing,
        /// which gives Download. If ServerVersion is "Error", BPlay keeps its current handler.
        /// </summary>
        private void CheckLocalGame(string path = null)
        {
            if (path == null)
            { 
                 // Index 0 holds the version and index 1 the path; either is null if the key or
                 // value is absent.
                 Version = GetRegedit()[0];
                 PathToGame = GetRegedit()[1];
                if (Version == null) Version = "none";
                if (PathToGame == null) PathToGame = "C:\\Program Files (x86)";
            }
          
            VersionLable.Text = "Version: " + Version + " / " + ServerVersion;
            PathLabel.Text = PathToGame;

            // The choice between Download and Update depends only on whether the game folder
            // exists. A missing game folder is never offered as Play.
            if ((Version != ServerVersion || !Directory.Exists(PathToGame + DirectoryNameGame)) && ServerVersion != "Error")
            {
                if (Directory.Exists(PathToGame + DirectoryNameGame))
                {
                    BPlay.Content = "Update";
                    // Each branch removes all three handlers before adding its own, so BPlay
                    // has exactly one Click handler. Removing a handler that isn't attached does
                    // nothing.
                    BPlay.Click -= Play;
                    BPlay.Click -= DonwloadButton;
                    BPlay.Click -= UpdateButton;
                    BPlay.Click += UpdateButton;
                }
                else
                {
                    BPlay.Content = "Dowload";
                    // Reset needs an existing clone, so it stays disabled until ChangeProgress or
                    // ShowFailure enables it again.
                    BReset.IsEnabled = false;
                    BPlay.Click -= Play;
                    BPlay.Click -= UpdateButton;
                    BPlay.Click -= DonwloadButton;
                    BPlay.Click += DonwloadButton;
                }
                
               
            }
            else if (Version == ServerVersion && PathToGame != null)
            {
                // Reached only when the versions match and the folder exists, since a missing
                // folder took the Download branch above.
                BPlay.Content = "Play";
                BPlay.Click -= DonwloadButton;
                BPlay.Click -= UpdateButton;
                BPlay.Click -= Play;
                BPlay.Click += Play;
            }
        }
        /// <summary>
        /// CreateSubKey opens the key under HKEY_CURRENT_USER and creates it if absent; a null
        /// argument leaves that value as it was.
        /// </summary>
        private void ChangeRegedit(string path = null, string version = null)
        {
            using (Microsoft.Win32.RegistryKey registrykey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"HoAERPublic"))
            {
                if (path != null) registrykey.SetValue("path", path);
                if (version != null) registrykey.SetValue("version", version);
            }
        }
        /// <summary>
        /// OpenSubKey returns null when the key is missing; the null-conditional calls then give
        /// null entries instead of throwing.
        /// </summary>
        private string[] GetRegedit()
        {
            using (Microsoft.Win32.RegistryKey registrykey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"HoAERPublic"))
            {
                return new string[] { registrykey?.GetValue("version")?.ToString(), registrykey?.GetValue("path")?.ToString() };
            }
        }
        
        /// <summary>
        /// Runs on the UI thread for each checkout progress report. The step where current equals
        /// maximum counts as a finished install: the buttons are enabled, the registry gets the
        /// path and server version, and both checks rerun so BPlay is rewired. For example, 250 of
        /// 250 finishes, while 249 of 250 only moves the bar.
        /// </summary>
        private void ChangeProgress(string path, int current, int maximum)
        {
            ProgresBar.Maximum = maximum;
            ProgresBar.Value = current;
            PathDownloadLabel.Text = path;

            if (current == maximum)
            {   
                BPlay.IsEnabled = true;
                BReset.IsEnabled = true;
                BBrowse.IsEnabled = true;
                ChangeRegedit(PathToGame, ServerVersion);
                Version = ServerVersion;
                PathDownloadLabel.Text = "Игра установлена";         
                // Fetching the server version again keeps the label and button in step with the
                // server.
                CheckServerGame();
                // A non-null argument keeps the Version just set instead of reading it again from
                // the registry.
                CheckLocalGame(PathToGame);
            }
        }
        /// <summary>
        /// Runs inside Task.Run when a download or update fails: shows the error, gives the buttons
        /// back and sets BPlay from the game folder as it now is.
        /// </summary>
        private void ShowFailure(Exception exp)
        {
            Dispatcher.Invoke(() =>
            {
                System.Windows.Forms.MessageBox.Show(exp.ToString());
                BPlay.IsEnabled = true;
                BReset.IsEnabled = true;
                BBrowse.IsEnabled = true;
                CheckLocalGame(PathToGame);
            });
        }
        /// <summary>
        /// The buttons stay disabled until ChangeProgress sees a finished checkout, or until
        /// ShowFailure reports a failed one.
        /// </summary>
        public async void DonwloadButton(object sender, RoutedEventArgs e)
        {
            // Disabled first, so a second click cannot start another clone into the same folder
            // while this one runs.
            BPlay.IsEnabled = false;
            BReset.IsEnabled = false;
            BBrowse.IsEnabled = false;
            // Every exception is caught inside the task, so none reach this async void method.
            await Task.Run(() =>
            {
                try
                {
                  Download(PathToGame + DirectoryNameGame);      
                }
                catch (Exception exp)
                {
                     if (exp is LockedFileException) { }
                     ShowFailure(exp);
                }
              

            });
           
        }
        public async void UpdateButton(object sender, RoutedEventArgs e)
        {
            BPlay.IsEnabled = false;
            BReset.IsEnabled = false;
            BBrowse.IsEnabled = false;
            await Task.Run(() =>
            {
                // A LibGit2Sharp exception, for example when the folder holds no repository, is
                // handled by deleting the game folder and cloning it again. Any other exception,
                // or a failure of that fallback, goes to ShowFailure.
                try
                {
                    Update(PathToGame + DirectoryNameGame);
                    Reset(PathToGame + DirectoryNameGame);
                }
                catch(Exception exp) { if (exp is LibGit2SharpException) { try { DeleteDirectory(PathToGame + DirectoryNameGame); Download(PathToGame + DirectoryNameGame); } catch (Exception downloadExp) { ShowFailure(downloadExp); } } else ShowFailure(exp); }

            });
            
        }
        public void ResetButton(object sender, RoutedEventArgs e)
        {
            // This handler already runs on the UI thread, so Reset and its progress callbacks run
            // inline and the window waits until the reset finishes. A folder that holds no game
            // repository throws, and the error is shown.
            Dispatcher.Invoke(() =>
            {
               try { Reset(PathToGame + DirectoryNameGame); }
               catch (Exception exp) { System.Windows.Forms.MessageBox.Show(exp.ToString()); }
            });     
        }
        /// <summary>
        /// Deletes target_dir depth-first. Each file's attributes are reset before deletion,
        /// because File.Delete throws on read-only files.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // A non-recursive delete works here only because every file and subfolder has already
            // been removed.
            Directory.Delete(target_dir, false);
        }
        private void PageMain_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation click creates a new page instance, so a page keeps no state between
            // visits.
            MainFrame.Content = new Main();
            NextPages(PageMain);
        }
        private void PageMap_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Content = new Maps();
            NextPages(PageMap);
        }
        private void PageSettings_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Content = new Settings();
            NextPages(PageSettings);
        }
        /// <summary>
        /// Gives the chosen button the dark selected colors and resets every other button in the
        /// array to the default ones.
        /// </summary>
        private void NextPages(Button button)
        {
            button.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF272727");
            button.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF76787A");

            for (int i = 0; i < buttons.Length; i++) if (button != buttons[i]) { buttons[i].Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF3A3A3A"); buttons[i].Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFF0F8FF"); }    
        }
    }
}
