/*
 * Deduplicates and sorts the lines of neuro.txt into out.txt, then removes the line break that
 * WriteAllLines leaves after the last line.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Sorter
{
    class Program
    {
        static void Main(string[] args)
        {
            List<string> before = File.ReadAllLines("neuro.txt").ToList();

            before = before.Distinct().ToList();

            before.Sort();

            File.WriteAllLines("out.txt", before);

            string final = File.ReadAllText("out.txt");

            // For a trailing \r\n this trim does nothing because \n is last; the next two trims
            // remove the \n and then the \r.
            final = final.Trim('\r');
            final = final.Trim('\n');
            final = final.Trim('\r');

            File.WriteAllText("out.txt", final);
        }
    }
}
