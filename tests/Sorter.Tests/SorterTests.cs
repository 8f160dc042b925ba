/*
 * Runs the built Sorter.exe in a fresh working folder and expects it to exit with 0. For example,
 * neuro.txt holding pear, apple, a blank line, pear, banana, apple must become out.txt holding
 * apple, banana, pear, joined by the platform's line break with none after the last line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sorter.Tests
{
    public class SorterTests : WorkingFolder
    {
        [Fact]
        public void WritesDistinctSortedLinesWithoutTrailingLineBreak()
        {
            File.WriteAllText(Path.Combine(Folder, "neuro.txt"), "pear\napple\n\npear\nbanana\napple\n");

            using (var sorter = Process.Start(new ProcessStartInfo(Built("Sorter.exe")) { WorkingDirectory = Folder, UseShellExecute = false }))
            {
                sorter.WaitForExit();
                Assert.Equal(0, sorter.ExitCode);
            }

            Assert.Equal(string.Join(Environment.NewLine, "apple", "banana", "pear"), File.ReadAllText(Path.Combine(Folder, "out.txt")));
        }
    }
}
