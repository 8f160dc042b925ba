/*
 * Fetches files over HTTP and reads the published version numbers. Both DownloadFile overloads
 * share one WebClient and report failure through success instead of throwing. GetFileVersions
 * loads a web page and takes the text of its LC1 element. It decodes that text with DafEntity's
 * Light coder into a DafContent, then parses the SSLaucher and SSCore entries as versions.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using HtmlAgilityPack;
using DafEntity.DataFile;
using DafEncoding = DafEntity.DafCoder.Encoding;

namespace MainLauncher
{
    public static class Downloader
    {
        private const string _versionsFileUrl = "https://github.com/Milerio/Sorter/blob/master/VDafPage";

        /// <summary>
        /// Shared by both overloads; a WebClient runs one operation at a time, so calls must not
        /// overlap.
        /// </summary>
        private static WebClient _webClient = new WebClient();

        public static void DownloadFile(string fileUrl, string downloadFolder, out bool success)
        {
            // The saved name is the last URL path segment; for example, a URL ending in
            // /SSCore.exe is saved as SSCore.exe inside downloadFolder.
            var fileName = Path.GetFileName(fileUrl);
            var downloadPath = Path.Combine(downloadFolder, fileName);

            try
            {
                _webClient.DownloadFile(new Uri(fileUrl), downloadPath);
                success = true;
                return;
            }
            catch
            {
                // Any exception, including a malformed URL or an unwritable path, becomes success
                // = false.
                success = false;
            }            
        }

        public static void DownloadFile(string fileUrl, FileInfo newFile, out bool success)
        {
            try
            {
                _webClient.DownloadFile(new Uri(fileUrl), newFile.FullName);
                success = true;
                return;
            }
            catch
            {
                success = false;
            }
        }

        public static (Version launcherVersion, Version sorterCoreVersion) GetFileVersions()
        {
            var htmlWeb = new HtmlWeb();

            // Nothing here catches failures: an unreachable page or a missing LC1 node propagates
            // to the caller.
            var dafContent = new DafContent(DafEncoding.Light.DecodingToString(DafEncoding.ToBytes(htmlWeb.Load(_versionsFileUrl).DocumentNode.SelectSingleNode(@"//*[@id='LC1']").InnerText), Encoding.Unicode));
            
            var launcherVersString = dafContent.GetByName("SSLaucher").GetStringValue();
            var sorterVersString = dafContent.GetByName("SSCore").GetStringValue();

            // Both strings must parse as versions, for example "1.2.3"; anything else throws.
            var launcherVersion = new Version(launcherVersString);
            var sorterVersion = new Version(sorterVersString);

            return (launcherVersion, sorterVersion);
        }
    }
}
