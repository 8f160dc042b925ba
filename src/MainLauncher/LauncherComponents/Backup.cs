using System;
using System.IO;

namespace MainLauncher.LauncherComponents
{
    /// <summary>
    /// Backups live in "Backup" under the working directory. The folder is created on first use and
    /// looked up again on every access.
    /// </summary>
    public static class Backup
    {
        private const string _backupName = "Backup";
        public static DirectoryInfo BackupFolder => GetBackupFolder();

        /// <summary>
        /// Deletes files only. Subfolders are left in place.
        /// </summary>
        public static void ClearAll()
        {
            foreach (var file in BackupFolder.GetFiles())
            {
                File.Delete(file.FullName);
            }
        }

        /// <summary>
        /// Удаляет данные файла из папки BackUp
        /// </summary>
        public static void Clear(string fileName)
        {
            var newPath = Path.Combine(BackupFolder.FullName, fileName);
            File.Delete(newPath);
        }

        /// <summary>
        /// Копирует переданный файл в папку с бекапами
        /// </summary>
        /// <param name="file">Файл, который нужно скопировать</param>
        public static void Copy(FileInfo file)
        {
            var newPath = Path.Combine(BackupFolder.FullName, file.Name);
            // Removing any earlier copy first lets File.Copy succeed. File.Delete does nothing
            // when the file is absent.
            File.Delete(newPath);
            File.Copy(file.FullName, newPath);
        }
        /// <summary>
        /// Перемещает переданный файл в папку с бекапами
        /// </summary>
        /// <param name="file">Файл, который нужно переместить</param>
        public static void Move(FileInfo file)
        {
            // File.Move throws if a file with this name already exists in Backup. LauncherStart
            // empties the folder at startup for this reason.
            var backupPath = Path.Combine(BackupFolder.FullName, file.Name);
            File.Move(file.FullName, backupPath);
        }

        /// <summary>
        /// Перемещает файл из папки с бэкапами в основную папку
        /// </summary>
        /// <param name="fileName">Имя файла, который нужно достать из бекапов</param>
        public static void Restore(string fileName)
        {
            var backupPath = Path.Combine(BackupFolder.FullName, fileName);

            // The destination is always the working directory, whatever folder the file came from.
            File.Move(backupPath, Path.Combine(Environment.CurrentDirectory, fileName));
        }



        private static DirectoryInfo GetBackupFolder()
        {
            var backupFolderPath = Path.Combine(Environment.CurrentDirectory, _backupName);
            var backupDirectory = new DirectoryInfo(backupFolderPath);

            if (!backupDirectory.Exists)
            {
                backupDirectory.Create();
                // A fresh DirectoryInfo is created so the returned instance reports the folder as
                // existing.
                backupDirectory = new DirectoryInfo(backupFolderPath);
            }

            return backupDirectory;
        }
    }
}
