// Stands in for SSCore, another program of the launcher's maker, which can't be had here:
// it only says that it started, with its version.
using System;
using System.Diagnostics;
using System.Reflection;

namespace SSCore
{
    class Program
    {
        static void Main(string[] args)
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            Console.WriteLine("SSCore " + version + " started");
        }
    }
}
