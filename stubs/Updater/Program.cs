// Stand-in for the launcher's own updater, which is not part of this project. The Settings page
// starts it with the launcher's folder, file name without extension and full path; it only
// prints the arguments it was started with, one a line, and exits 0.
using System;

namespace Updater
{
    class Program
    {
        static int Main(string[] args)
        {
            foreach (string arg in args) Console.WriteLine(arg);
            return 0;
        }
    }
}
