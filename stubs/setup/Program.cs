// Stand-in for the setup.exe that InstallShield leaves in the product's uninstall folder.
// It uninstalls nothing: it prints its arguments on one line, then the response file named by /f1<path>.
using System;
using System.IO;

namespace Setup
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine(string.Join(" ", args));
            foreach (string arg in args)
            {
                if (arg.StartsWith("/f1"))
                    Console.Write(File.ReadAllText(arg.Substring(3)));
            }
            return 0;
        }
    }
}
