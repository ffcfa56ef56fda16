/*
 * Runs appcmd.exe from the Windows system folder with the given arguments and returns its standard
 * output as non-empty lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BelmeRex.API.IIS
{
    internal class AppCmd
    {
        private static String SystemRoot = Environment.ExpandEnvironmentVariables("%systemroot%");
        private static String AppCmdPath = Path.Combine(SystemRoot, @"system32\inetsrv\appcmd.exe");
        private static String[] LineBreak = new[] { Environment.NewLine };

        internal static IEnumerable<String> GetOutput(String args)
        {
            // Without appcmd every call returns no lines, so lookups find nothing and set commands
            // do nothing.
            if (!File.Exists(AppCmdPath))
                return new List<string>();

            string output = "";
            ProcessStartInfo info = new ProcessStartInfo(AppCmdPath, args)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process proc = Process.Start(info))
            {
                // Reading all output before waiting avoids a hang when the child process fills the
                // output pipe.
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
            }

            return NewLineSplit(output);
        }

        internal static String Quote(String value)
        {
            // Embedded double quotes are removed, not escaped, and null becomes an empty quoted
            // string.
            return "\"" + (value ?? "").Replace("\"", "") + "\"";
        }

        private static String[] NewLineSplit(String value)
        {
            return value.Split(LineBreak, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
