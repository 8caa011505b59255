/*
 * Wraps BackgroundWorker so that its DoWork and RunWorkerCompleted events go to private handlers
 * wired in the constructor, and turns a shared success flag into one of two outcome delegates.
 * Work resets success to false on the worker thread. When the run ends, WorkerCompleted calls
 * CloseOutResponse, which raises OnRequestSucceeded or OnRequestFailed with a null EventArgs.
 */
using System;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace melriza
{
    public class GenericBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Written by Work on the worker thread and read by CloseOutResponse once
        /// RunWorkerCompleted fires.
        /// </summary>
        private bool success = false;
        private string errormessage;

        // Public Common Results
        public bool Success { get { return success; } }
        public string ErrorMessage { get { return errormessage; } }

        // Events
        public EventHandler OnRequestSucceeded;
        public EventHandler OnRequestSubmitted;
        public EventHandler OnRequestFailed;

        public GenericBackgroundWorker()
        {
            DoWork += new DoWorkEventHandler(Work);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            // Without this flag a call to ReportProgress throws InvalidOperationException.
            WorkerReportsProgress = true;
        }

        // Work ========================================================================
        //
        private void Work(object sender, DoWorkEventArgs e)
        {
            // Initialization
            success = false;
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // WorkerCompleted ========================================================================
        //
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CloseOutResponse();
        }

        private void CloseOutSubmit()
        {
            if (success)
            {
                if(OnRequestSubmitted != null) { OnRequestSubmitted(this, null); }
            }
            else
            {
                if(OnRequestFailed != null) { OnRequestFailed(this, null); }
            }
        }

        /// <summary>
        /// Each delegate is null-checked before it is invoked, so a run with no subscribers ends
        /// without raising anything.
        /// </summary>
        private void CloseOutResponse()
        {
            if (success)
            {
                if(OnRequestSucceeded != null) { OnRequestSucceeded(this, null); }
            }
            else
            {
                if(OnRequestFailed != null) { OnRequestFailed(this, null); }
            }
        }
    }
}
