/*
 * Updates and starts the launcher executable and the SSCore program, downloading both from fixed
 * URLs. Executables are found by the ProductName in their version resource rather than by file
 * name. The current file is moved into the Backup folder before downloading, so a failed download
 * can put it back. The update methods pad their run time to about five seconds before starting the
 * new program. They then end the whole process with Environment.Exit, so nothing after them runs.
 * All paths start from Environment.CurrentDirectory.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace MainLauncher
{
    public static class Launcher
    {
        private const string _sorterCoreProductName = "SSCore";
        private const string _sorterExeUrl = "https://raw.githubusercontent.com/Milerio/Sorter/master/SSCore.exe";
        private const string _launcherExeUrl = "https://raw.githubusercontent.com/Milerio/Sorter/master/MainLauncher.exe";
        /// <summary>
        /// The new launcher is saved under this fixed name, whatever the running file is called.
        /// </summary>
        private const string _launcherName = "Sorter.exe";
        private const string _launcherProductName = "MainLauncher";

        public static void UpdateAndRunLauncher()
        {
            // Для того, чтоб заставка была нормальной длины даже если скачается всё быстро
            var startTime = DateTime.Now;

            var executableFile = new FileInfo(DataFolder.Data.ExecutablePath);
            var launcherFolder = Environment.CurrentDirectory;
            
            // The running file is moved to Backup first, so a file with the same name can be
            // written in its place.
            var newLauncher = new FileInfo(Path.Combine(launcherFolder, _launcherName));

            // Перемещаем старый файл лаунчера в бекап
            LauncherComponents.Backup.Move(executableFile);
            // Устанавливаем новый лаунчер
            Downloader.DownloadFile(_launcherExeUrl, newLauncher, out var success);

            if (!success)
            {
                // Restore moves the backed-up file from Backup into the working directory under
                // its original name.
                LauncherComponents.Backup.Restore(Path.GetFileName(executableFile.FullName));

                if (MessageBox.Show("Failed to update launcher automatically, do you want to download manually?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Process.Start(_launcherExeUrl);
                }

                // The process exits on failure whether or not the user chose the manual download.
                Environment.Exit(0);
            }

            // вычисляем, сколько времени уже было потрачено
            var timeSpend = DateTime.Now - startTime;
            // Статрт с задержкой - 5 сек
            int delay = 0;
            // Если потрачено больше 5 сек - не ждём
            if (timeSpend.TotalMilliseconds > 5000d)
            {
                delay = 0;
            }
            else // иначе рассчитываем, сколько нужно ждать
            {
                // For example, 1200 ms spent gives delay = 5000 - 1200 = 3800, so the new program
                // starts about 5 s after startTime; the cast drops fractions of a millisecond.
                delay = 5000 - (int)timeSpend.TotalMilliseconds;
            }

            // Blocks the calling thread; MainWindow calls these methods through Task.Run, so the
            // UI thread is not the one waiting.
            Task.Delay(delay).Wait();

            Process.Start(newLauncher.FullName);

            Environment.Exit(0);
        }

        public static void UpdateAndRunSorterCore()
        {
            // Для того, чтоб заставка была нормальной длины даже если скачается всё быстро
            var startTime = DateTime.Now;

            // SSCore lives in Data under the working directory; creating the folder lets the
            // download succeed on a first install.
            var dataDirectory = new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Data"));
            
            if (!dataDirectory.Exists)
            {
                dataDirectory.Create();
            }

            // Found by ProductName, so a renamed SSCore file is still backed up; null on a first
            // install.
            var oldSCoreFile = GetExeFile(dataDirectory.FullName, _sorterCoreProductName);
            
            if (oldSCoreFile != null && oldSCoreFile.Exists)
            {
                LauncherComponents.Backup.Move(oldSCoreFile);
            }

            var newSCoreFile = new FileInfo(Path.Combine(dataDirectory.FullName, _sorterCoreProductName + ".exe"));
            
            Downloader.DownloadFile(_sorterExeUrl, newSCoreFile, out var success);

            if (!success)
            {
                if (oldSCoreFile != null)
                {
                    // Moves the backup straight back to its original path in Data, because
                    // Backup.Restore would place it in the working directory instead.
                    File.Move(Path.Combine(LauncherComponents.Backup.BackupFolder.FullName, oldSCoreFile.Name), oldSCoreFile.FullName);
                }

                if (MessageBox.Show("Failed to update SSCore automatically, do you want to download manually?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Process.Start(_sorterExeUrl);
                }

                Environment.Exit(0);
            }

            // вычисляем, сколько времени уже было потрачено
            var timeSpend = DateTime.Now - startTime;
            // Статрт с задержкой - 5 сек
            int delay = 0;
            // Если потрачено больше 5 сек - не ждём
            if (timeSpend.TotalMilliseconds > 5000d)
            {
                delay = 0;
            }
            else // иначе рассчитываем, сколько нужно ждать
            {
                delay = 5000 - (int)timeSpend.TotalMilliseconds;
            }

            Task.Delay(delay).Wait();

            // StartSSCore searches Data again by ProductName, so it finds the file just
            // downloaded.
            StartSSCore();

            Environment.Exit(0);
        }

        public static void StartSSCore()
        {
            var dataDirectory = new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Data"));

            var sorterCore = GetExeFile(dataDirectory.FullName, _sorterCoreProductName);

            if (sorterCore == null)
            {
                return;
            }

            // Before SSCore starts, a SSLock.lock file is ensured on the desktop; Create's stream
            // is disposed at once so the file is not held open.
            var file = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SSLock.lock"));

            if (!file.Exists)
            {
                file.Create().Dispose();
            }

            // Sets Hidden as the only attribute, replacing any others, each time SSCore starts.
            File.SetAttributes(file.FullName, FileAttributes.Hidden);

            Process.Start(sorterCore.FullName);
        }

        /// <summary>
        /// Версия установленного SorterCore. Возвращает null, если не удалось найти SSCore в папке Data
        /// </summary>
        public static Version CurrentSSCoreVersion()
        {
            var dataDirectory = Path.Combine(Environment.CurrentDirectory, "Data");

            var sorterCore = GetExeFile(dataDirectory, _sorterCoreProductName);

            if (sorterCore == null)
            {
                return null;
            }

            // ProductVersion must be a parsable version string; otherwise the Version constructor
            // throws, and MainWindow catches that.
            var version = FileVersionInfo.GetVersionInfo(sorterCore.FullName).ProductVersion;

            return new Version(version);
        }

        /// <summary>
        /// Returns the first file in the directory whose version-resource ProductName equals
        /// productName exactly, or null if the directory is missing or no file matches.
        /// </summary>
        private static FileInfo GetExeFile(string directoryPath, string productName)
        {
            if (!Directory.Exists(directoryPath))
            {
                return null;
            }

            foreach (var file in Directory.GetFiles(directoryPath))
            {
                if (FileVersionInfo.GetVersionInfo(file).ProductName == productName)
                {
                    var foundFile = new FileInfo(file);

                    if (!foundFile.Exists)
                    {
                        throw new Exception("Не удалось найти файл: " + file);
                    }

                    return foundFile;
                }
            }

            return null;
        }
    }
}
