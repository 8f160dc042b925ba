/*
 * Gives the file path of the assembly running this code, looked up on each read.
 */
using System.Reflection;

namespace MainLauncher.DataFolder
{
    internal static class Data
    {
        public static string ExecutablePath
        {
            get => ExecutableFilePath();
        }

        private static string ExecutableFilePath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
    }
}
