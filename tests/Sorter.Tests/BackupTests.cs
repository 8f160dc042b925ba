/*
 * Checks the launcher's backup helpers on files made in the temporary working folder that
 * WorkingFolder sets up for each test. The tests expect backups to land in a Backup subfolder of
 * that folder. Each test runs its steps in order, and each step depends on the files the one
 * before it left.
 */
using System.IO;
using MainLauncher.LauncherComponents;
using Xunit;

namespace Sorter.Tests
{
    public class BackupTests : WorkingFolder
    {
        /// <summary>
        /// The content is the file's name plus " content", so a restored or copied file can be
        /// matched to its source by its text alone.
        /// </summary>
        private FileInfo MakeFile(string name)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, name + " content");
            return new FileInfo(path);
        }

        [Fact]
        public void MoveThenRestoreBringsTheFileBack()
        {
            var file = MakeFile("Sorter.exe");

            Backup.Move(file);
            Assert.False(File.Exists(file.FullName));
            Assert.True(File.Exists(Path.Combine(Folder, "Backup", "Sorter.exe")));

            Backup.Restore("Sorter.exe");
            Assert.Equal("Sorter.exe content", File.ReadAllText(file.FullName));
            Assert.Empty(Backup.BackupFolder.GetFiles());
        }

        [Fact]
        public void CopyKeepsTheFileAndClearsEmptyTheFolder()
        {
            var first = MakeFile("first.txt");
            var second = MakeFile("second.txt");

            Backup.Copy(first);
            // Copying the same file twice checks that a second copy over an existing backup does
            // not throw.
            Backup.Copy(first);
            Backup.Copy(second);
            Assert.True(first.Exists);
            Assert.Equal("first.txt content", File.ReadAllText(Path.Combine(Folder, "Backup", "first.txt")));

            Backup.Clear("first.txt");
            Assert.Equal(new[] { "second.txt" }, System.Array.ConvertAll(Backup.BackupFolder.GetFiles(), backup => backup.Name));

            Backup.Copy(first);
            Backup.ClearAll();
            Assert.Empty(Backup.BackupFolder.GetFiles());
        }
    }
}
