/*
 * Reports available physical memory as a display string. A read-only "Available KBytes" counter is
 * created on the first read, and the figure is scaled to the largest unit that is at least 1.
 */
using System;

using System.Management;
using System.Diagnostics;
using System.Windows.Forms;

namespace melriza
{
    public class MemoryInfo
    {
        private bool initialized;

        private PerformanceCounter memCntr;

        public string MemoryStatus
        {
            get
            {
                if (!this.initialized)
                {
                    this.memCntr = new PerformanceCounter("Memory", "Available KBytes", true);
                    this.initialized = true;
                }
                double KiloBytes = this.memCntr.NextValue();
                double MegaBytes = KiloBytes / 1024;
                double GigaBytes = MegaBytes / 1024;


                // Example: 3,145,728 KB is 3072 MB and 3.00 GB, giving "Memory: 3.00 GB"; 512,000
                // KB is only 0.49 GB, so it falls to "Memory: 500 MB".
                if (GigaBytes >= 1)
                {
                    return "Memory: " + GigaBytes.ToString("F2") + " GB";
                }
                else if (MegaBytes >= 1)
                {
                    return "Memory: " + MegaBytes.ToString("F0") + " MB";
                }
                else
                {
                    return "Memory: " + KiloBytes.ToString("F0") + " KB";
                }
            }
        }
    }
}
