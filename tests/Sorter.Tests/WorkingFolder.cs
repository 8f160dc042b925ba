using System;
using System.IO;
using Xunit;

// The launcher works in Environment.CurrentDirectory, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sorter.Tests
{
    /// <summary>
    /// A fresh temporary folder, made the working folder for one test.
    /// </summary>
    public abstract class WorkingFolder : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected WorkingFolder()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        protected static string Built(string fileName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            Directory.Delete(Folder, true);
        }
    }
}
