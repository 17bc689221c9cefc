// Stand-in for a vendor's driver installer (and for the DSA installer that the update service starts):
// it records how it was started, in "<its own path>.log", and exits with the code that its
// "--exit-code <n>" argument names (0 when there is none), so that installs run for real here.
using System;
using System.IO;
using System.Reflection;

namespace StandInInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var exitCode = 0;
            var index = Array.IndexOf(args, "--exit-code");
            if (index >= 0 && index + 1 < args.Length && !int.TryParse(args[index + 1], out exitCode))
            {
                exitCode = 1;
            }

            var location = Assembly.GetExecutingAssembly().Location;
            File.AppendAllText(location + ".log", $"{DateTime.Now:o}\t{Environment.CurrentDirectory}\t{string.Join(" ", args)}\t{exitCode}{Environment.NewLine}");
            return exitCode;
        }
    }
}
