using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Reflection;

namespace Lan
{
    /// <summary>
    /// Drives the launcher's own update button on the settings page. It compares this assembly's
    /// version with the text of the online version file and, if they differ, lets the button start
    /// Updater.exe.
    /// </summary>
    public class UpdaterLauncher
    {
        public Button Button;

        public string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string ServerVersion = "Error";
        public string LinkRepository = "https://github.com/Brasalin/Lan.git";
        public string LinkVersionFile = "https://raw.githubusercontent.com/Brasalin/Lan/master/Version.txt";
        public string PathToLauncher = Assembly.GetExecutingAssembly().Location;
        public string DirectoryNameLauncher = @"\Launcher";
        public string ExeLauncher = AppDomain.CurrentDomain.FriendlyName;


        public UpdaterLauncher(Button button, TextBlock textBlock)
        {
            button.IsEnabled = false;
            if (Internet.OK())
            {
                CheckServerLauncher();

                Console.WriteLine(Path.GetDirectoryName(PathToLauncher));
                Console.WriteLine(ExeLauncher);
                Console.WriteLine(Path.GetFileNameWithoutExtension(ExeLauncher));
                // The button is enabled only when online, the version file was read and the
                // versions differ as strings. Otherwise it keeps the disabled state set above.
                if (Version != ServerVersion && ServerVersion != "Error")
                {
                    button.IsEnabled = true;
                    button.Click += UpdateButton;
                }
            }
            textBlock.Text = "Version: " + Version +" / " + ServerVersion;
        }
        private void UpdateButton(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes three quoted arguments so that paths with spaces stay whole: the launcher
                // folder, the exe name without extension, and the full exe path. Example:
                // "C:\Games\Launcher" "Lan" "C:\Games\Launcher\Lan.exe".
                Process.Start("Updater.exe", "\"" + Path.GetDirectoryName(PathToLauncher) + "\" \"" + Path.GetFileNameWithoutExtension(ExeLauncher) + "\" \"" + PathToLauncher + "\"");
            }
            catch (Exception exp)
            {

                MessageBox.Show(exp.ToString());
            }
        }
        private void CheckServerLauncher()
        {
            //C# предложил
            ServicePointManager.Expect100Continue = true;
            // This is process-wide, so every later HttpWebRequest in the app, including those from
            // MainWindow, is limited to TLS 1.2.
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
                        // With no charset in the response, StreamReader falls back to UTF-8 with
                        // byte-order-mark detection.
                        if (myHttpWebResponse.CharacterSet == null)
                        {
                            readStream = new StreamReader(receiveStream);
                        }
                        else
                        {
                            readStream = new StreamReader(receiveStream, System.Text.Encoding.GetEncoding(myHttpWebResponse.CharacterSet));
                        }
                        //Таки получаем версию с сервера
                        // A newline or spaces around the version text are trimmed off.
                        ServerVersion = readStream.ReadToEnd().Trim();
                        readStream.Close();
                    }
                }
            }
            catch (WebException) { }
        }
    }
}
