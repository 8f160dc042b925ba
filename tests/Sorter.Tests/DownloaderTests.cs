using System;
using System.IO;
using System.Net;
using System.Text;
using MainLauncher;
using Xunit;

namespace Sorter.Tests
{
    public class DownloaderTests : WorkingFolder
    {
        private readonly LocalServer _server = new LocalServer();

        public DownloaderTests()
        {
            _server.Files["SSCore.exe"] = Encoding.UTF8.GetBytes("new SSCore");
        }

        /// <summary>
        /// Sends the launcher's fixed addresses to the local server's page.
        /// </summary>
        private class ToLocalPage : IWebRequestCreate
        {
            public static string Page;

            public WebRequest Create(Uri uri) => WebRequest.CreateHttp(Page);
        }

        [Fact]
        public void GetFileVersionsReadsTheVersionsPage()
        {
            var content = Convert.ToBase64String(Encoding.Unicode.GetBytes("SSLaucher = 2.1.0.0\r\nSSCore = 1.3.0\r\n"));
            _server.Files["versions"] = Encoding.UTF8.GetBytes("<html><body><table><tr><td id=\"LC1\">" + content + "</td></tr></table></body></html>");
            ToLocalPage.Page = _server.Address + "versions";
            // RegisterPrefix holds for the rest of the process, so later https requests through
            // WebRequest also reach this page.
            WebRequest.RegisterPrefix("https://", new ToLocalPage());

            var versions = Downloader.GetFileVersions();

            Assert.Equal(new Version(2, 1, 0, 0), versions.launcherVersion);
            Assert.Equal(new Version(1, 3, 0), versions.sorterCoreVersion);
        }

        [Fact]
        public void DownloadFileFetchesIntoAFolderOrAFile()
        {
            Downloader.DownloadFile(_server.Address + "SSCore.exe", Folder, out var success);
            Assert.True(success);
            Assert.Equal("new SSCore", File.ReadAllText(Path.Combine(Folder, "SSCore.exe")));

            var newFile = new FileInfo(Path.Combine(Folder, "Sorter.exe"));
            // This call passes a FileInfo instead of a folder, and the test expects the download
            // under that file's own name, Sorter.exe, rather than the served name.
            Downloader.DownloadFile(_server.Address + "SSCore.exe", newFile, out success);
            Assert.True(success);
            Assert.Equal("new SSCore", File.ReadAllText(newFile.FullName));
        }

        [Fact]
        public void DownloadFileReportsAMissingFile()
        {
            Downloader.DownloadFile(_server.Address + "missing.exe", Folder, out var success);
            Assert.False(success);

            Downloader.DownloadFile(_server.Address + "missing.exe", new FileInfo(Path.Combine(Folder, "missing.exe")), out success);
            Assert.False(success);
        }

        /// <summary>
        /// The server is closed first, then the base class restores the working directory and
        /// deletes the folder.
        /// </summary>
        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }
    }
}
