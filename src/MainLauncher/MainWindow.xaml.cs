/*
 * Splash window that decides at initialization whether the launcher or SSCore needs updating.
 * Window_Initialized fetches the published versions and runs LauncherStart on the UI thread.
 * Updates go to background tasks that download, wait and exit the process. An up-to-date SSCore is
 * started at once and the process exits. Window_Loaded staggers three progress bars into
 * indeterminate mode.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Reflection;

namespace MainLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Published versions, fetched once at initialization and compared in LauncherStart.
        /// </summary>
        private (Version launcherVersion, Version sorterCoreVersion) _versions;

        public MainWindow()
        {
            InitializeComponent();
        }


        private void Window_Initialized(object sender, EventArgs e)
        {
            // установка фона
            MainGrid.Background = new SolidColorBrush(Color.FromRgb(117, 195, 57));

            // узнаём версии
            _versions = Downloader.GetFileVersions();
            // Запускаем установку (если нужно), или просто запускаем блокировщик и закрываемся
            LauncherStart();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartBar();
        }

        private void LauncherStart()
        {
            // Backup is emptied at each start, so it only holds files moved during the current
            // run.
            LauncherComponents.Backup.ClearAll();

            // A launcher update takes priority, and SSCore is not checked until the launcher is
            // current.
            if (_versions.launcherVersion > Assembly.GetExecutingAssembly().GetName().Version)
            {
                Task.Run(() =>
                {
                    Launcher.UpdateAndRunLauncher();
                });

                return;
            }

            Version sorterVersion = null;
            // Any failure reading the installed version, such as an unparsable ProductVersion, is
            // treated like a missing SSCore and triggers a fresh download.
            try { sorterVersion = Launcher.CurrentSSCoreVersion(); } catch { }

            if (sorterVersion == null)
            {
                Task.Run(() =>
                {
                    Launcher.UpdateAndRunSorterCore();
                });

                return;
            }

            if (_versions.sorterCoreVersion > sorterVersion)
            {
                Task.Run(() =>
                {
                    Launcher.UpdateAndRunSorterCore();
                });

                return;
            }

            Launcher.StartSSCore();

            Environment.Exit(0);
        }

        private void StartBar()
        {
            Task.Run(() =>
            {
                Action firstIndeterminate = () => { this.progressBar1.IsIndeterminate = true; };
                Action secondIndeterminate = () => { this.progressBar2.IsIndeterminate = true; };
                Action thirdIndeterminate = () => { this.progressBar3.IsIndeterminate = true; };

                progressBar1.Dispatcher.Invoke(firstIndeterminate);
                // Bars are 350 ms apart; Dispatcher.Invoke applies each change on the UI thread.
                Task.Delay(350).Wait();
                progressBar2.Dispatcher.Invoke(secondIndeterminate);
                Task.Delay(350).Wait();
                progressBar3.Dispatcher.Invoke(thirdIndeterminate);
            });
        }
    }

}
