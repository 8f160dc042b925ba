/*
 * Checks how the launcher reads the installed SSCore version and starts it, using the SSCore stub
 * built beside the tests as the installed copy. The constructor makes a Data folder holding only
 * an unrelated text file, and the version test expects null while nothing else is there.
 * InstallSSCore then copies the built stub into that folder. The start test calls libc to redirect
 * file descriptor 1 while SSCore starts, so the child's inherited standard output lands in a file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using MainLauncher;
using Xunit;

namespace Sorter.Tests
{
    public class LauncherTests : WorkingFolder
    {
        private readonly string _data;

        public LauncherTests()
        {
            _data = Directory.CreateDirectory(Path.Combine(Folder, "Data")).FullName;
            File.WriteAllText(Path.Combine(_data, "notes.txt"), "not SSCore");
        }

        private void InstallSSCore() => File.Copy(Built("SSCore.exe"), Path.Combine(_data, "SSCore.exe"));

        [Fact]
        public void CurrentSSCoreVersionIsTheInstalledOnesOrNull()
        {
            // A first run: no Data folder yet.
            Environment.CurrentDirectory = _data;
            Assert.Null(Launcher.CurrentSSCoreVersion());

            Environment.CurrentDirectory = Folder;
            Assert.Null(Launcher.CurrentSSCoreVersion());

            InstallSSCore();

            // The expected version has to match the product version the SSCore stub is built with,
            // which it also prints when started.
            Assert.Equal(new Version(1, 2, 0), Launcher.CurrentSSCoreVersion());
        }

        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);

        [Fact]
        public void StartSSCoreMakesTheLockAndStartsIt()
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.DoNotVerify);
            var lockFile = Path.Combine(Directory.CreateDirectory(desktop).FullName, "SSLock.lock");
            File.Delete(lockFile);

            Launcher.StartSSCore();
            // With SSCore not installed yet, the test expects no lock file to be left on the
            // desktop.
            Assert.False(File.Exists(lockFile));

            InstallSSCore();
            var output = Path.Combine(Folder, "output.txt");
            // SSCore writes to the standard output it inherits: send this process's to a file meanwhile.
            var standardOutput = dup(1);
            using (var file = File.Create(output))
            {
                // Descriptor 1 points at the file only while the child starts, so the child
                // inherits it. The saved copy is put back before the file is closed.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                Launcher.StartSSCore();
                dup2(standardOutput, 1);
            }

            Assert.True(File.Exists(lockFile));
            // SSCore runs as its own process, so this loop polls for up to about ten seconds (100
            // tries of 100 ms) before the output is compared.
            for (var i = 0; i < 100 && !File.ReadAllText(output).Contains("SSCore"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("SSCore 1.2.0 started", File.ReadAllText(output).Trim());
        }
    }
}
