/*
 * Looks up the full path of a program file on a BackgroundWorker thread. The caller fills
 * searchitem with an application kind and a file name in cmd, then starts the worker. Work
 * replaces cmd with the path that FindProgramFiles returns, and sets exists and success when a
 * path was found. FindProgramFiles probes a fixed list of install folders chosen by application
 * kind, then the Windows system folders, and keeps the first hit. When the run ends,
 * OnWorkCompleted is raised with a null EventArgs, and callers read the result back from
 * searchitem.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.ComponentModel;

using System.Management;
using System.Windows;

namespace melriza
{
    /// <summary>
    /// Serves as both the input and the output of a search: cmd goes in as a file name and comes
    /// back as a full path or as null.
    /// </summary>
    public class SysControlCommandItem
    {
        public SysControlWidget.SysControlApplication app;
        public bool exists;
        public string cmd;
    }

    public class SysControlBackgroundWorker : BackgroundWorker
    {
        private bool success = false;
        private string errormessage;

        public bool Success { get { return success; } }
        public string ErrorMessage { get { return errormessage; } }

        // Events
        public EventHandler OnWorkCompleted;

        // Configuration
        //
        public SysControlCommandItem searchitem = new SysControlCommandItem();

        public SysControlBackgroundWorker()
        {
            DoWork += new DoWorkEventHandler(Work);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            WorkerReportsProgress = true;
        }

        // Work
        //
        private void Work(object sender, DoWorkEventArgs args)
        {
            try
            {
                success = false;
                // Reset before the search so a run that finds nothing does not report the previous
                // hit.
                searchitem.exists = false;

                // cmd is overwritten in place. After a miss it is null, so running again without
                // setting cmd makes FindProgramFiles return null at once.
                searchitem.cmd = FindProgramFiles(searchitem.cmd, searchitem.app);

                if(searchitem.cmd != null)
                {
                    searchitem.exists = true;
                    success = true;
                }
            }
            catch(Exception ex)
            {
                // success and exists keep their reset false values when an exception reaches this
                // point.
                errormessage = ex.Message;
            }
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // WorkerCompleted ---------------------- 
        //
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised from RunWorkerCompleted, which BackgroundWorker invokes through the
            // synchronization context captured when RunWorkerAsync was called.
            if(OnWorkCompleted != null) { OnWorkCompleted(this, null); }
        }

        /// <summary>
        /// Returns the first path found. It returns null when filename is null, when nothing
        /// matches, or when any probe throws. Being public, it can also be called directly on the
        /// caller's thread.
        /// </summary>
        public string FindProgramFiles(string filename, SysControlWidget.SysControlApplication app)
        {
            if(filename == null) { return null; }

            // Holds the found path. Each later probe is guarded by exists == null, so the first
            // folder that yields a match wins.
            string exists = null;

            try
            {
                // The five application values in the first case search each known install folder
                // recursively, with the numbered folders tried in descending order and the plain
                // folder last. Other values fall through to the shared system-folder search.
                switch (app)
                {
                    case SysControlWidget.SysControlApplication.Word:
                    case SysControlWidget.SysControlApplication.Excel:
                    case SysControlWidget.SysControlApplication.PowerPoint:
                    case SysControlWidget.SysControlApplication.Outlook:
                    case SysControlWidget.SysControlApplication.Access:
                        if (exists == null && Directory.Exists("C:\\Program Files\\Microsoft Office 15"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Microsoft Office 15\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files\\Microsoft Office 14"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Microsoft Office 14\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program File\\Microsoft Office 13"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Microsoft Office 13\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files\\Microsoft Office 12"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Microsoft Office 12\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files\\Microsoft Office"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Microsoft Office\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files (x86)\\Microsoft Office\\Office15"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Microsoft Office\\Office15\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files (x86)\\Microsoft Office\\Office14"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Microsoft Office\\Office14\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files(x86)\\Microsoft Office\\Office13"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Microsoft Office\\Office13\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files(x86)\\Microsoft Office\\Office12"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Microsoft Office\\Office12\\", filename, SearchOption.AllDirectories);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files (x86)\\Microsoft Office"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Microsoft Office\\", filename, SearchOption.AllDirectories);
                        }
                        break;

                    // Only the top directory of each of the two Program Files folders is searched
                    // here.
                    case SysControlWidget.SysControlApplication.InternetExplorer:
                        if (exists == null && Directory.Exists("C:\\Program Files\\Internet Explorer"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files\\Internet Explorer\\", filename, SearchOption.TopDirectoryOnly);
                        }

                        if (exists == null && Directory.Exists("C:\\Program Files (x86)\\Internet Explorer"))
                        {
                            exists = Utilities.commands.FindFile("C:\\Program Files (x86)\\Internet Explorer\\", filename, SearchOption.TopDirectoryOnly);
                        }
                        break;
                }

                // Every application kind, including kinds with no case above, ends with these two
                // top-level searches.
                if (exists == null && Directory.Exists("C:\\Windows\\System32"))
                {
                    exists = Utilities.commands.FindFile("C:\\Windows\\System32\\", filename, SearchOption.TopDirectoryOnly);
                }

                if (exists == null && Directory.Exists("C:\\Windows"))
                {
                    exists = Utilities.commands.FindFile("C:\\Windows\\", filename, SearchOption.TopDirectoryOnly);
                }
            }
            catch(Exception)
            {
                // An exception from any probe ends the whole search with null, so folders after
                // the one that failed are not tried.
                exists = null;
            }

            return exists;
        }
    }
}
