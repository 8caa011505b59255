/*
 * Wraps finding a file on disk and launching an external program through the shell. The
 * four-argument RunCommand passes to the five-argument form with elevation off. That form builds
 * the start settings, optionally blocks until the child exits, and swallows every launch error, so
 * callers get no success or failure signal.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace melriza
{
    /// <summary>
    /// Event payload carrying a command string; only code in this assembly can change Command after
    /// construction.
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        public string Command { get; internal set; }

        public CommandEventArgs(string Command)
        {
            this.Command = Command;
        }
    }


    public class Commands
    {
        public Commands() {}

        public string FindFile(string path, string filename, SearchOption options)
        {
            // GetFiles collects every match before the loop returns the first, so a recursive
            // search walks the whole tree; no match gives null, and a missing directory throws to
            // the caller.
            string[] files = Directory.GetFiles(path, filename, options);
            foreach (var filepath in files)
            {
                return filepath;
            }
            return null;
        }

        public void RunCommand(string command, string arguments, bool waitforexit, bool hidden) 
        {
            RunCommand(command, arguments, waitforexit, hidden, false);
        }

        // Platform Command Line Utility
        public void RunCommand(string command, string arguments, bool waitforexit, bool hidden, bool admin)
        {
            ProcessStartInfo pi = new ProcessStartInfo();
            // Shell execution is required for the "runas" verb set below to take effect and prompt
            // for elevation.
            pi.UseShellExecute = true;
            // Children start in C:\, so relative paths in arguments resolve from there.
            pi.WorkingDirectory = "C:\\";
            if (admin)
            {
                pi.Verb = "runas";
            }
            if (hidden)
            {
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                pi.CreateNoWindow = true;
            }
            else 
            {
                pi.WindowStyle = ProcessWindowStyle.Normal;
                pi.CreateNoWindow = false;
            }
            pi.FileName = command;
            pi.Arguments = arguments;

            try
            {
                // Disposing the Process object only releases its handle; the child keeps running
                // unless waitforexit made this thread block until it ended.
                using (Process process = Process.Start(pi))
                {
                 
                    if (waitforexit)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
                // It failed.
            }

        }
    }
}
