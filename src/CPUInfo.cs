/*
 * Samples per-core processor load through Windows performance counters, one "% Processor Time"
 * counter per logical processor. Reading CoreUsage is the only thing that refreshes the data. On
 * first use it builds the counters and a parallel list of values, then on each read it samples
 * every counter and recomputes the average that CpuUsage returns. CpuUsage therefore holds the
 * figure from the last CoreUsage read, and stays 0 until the first one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace melriza
{
    public class CPUInfo
    {
        private bool initialized;
        private int numcores = Environment.ProcessorCount;
        private double cpuusage;

        private List<PerformanceCounter> performanceCounters = new List<PerformanceCounter>();
        private List<double> performanceValues = new List<double>();

        public int NumCores
        {
            get { return this.numcores; }
        }

        public double CpuUsage
        {
            get { return cpuusage; }
        }
        
        public List<double> CoreUsage
        {
            get 
            {
                // Update overwrites this same list instance in place, so a caller that keeps the
                // returned list sees later samples change it.
                Update();
                return performanceValues;
            }
        }

        private void Initialize()
        {
            if (!initialized)
            {
                // Counter instance names run from "0" to numcores-1, and the two lists stay
                // index-aligned so Update can pair each counter with its slot.
                for (int i = 0; i < numcores; i++)
                {
                    PerformanceCounter performanceCounter = new PerformanceCounter("Processor", "% Processor Time", i.ToString());
                    performanceCounters.Add(performanceCounter);

                    double value = 0;
                    performanceValues.Add(value);
                }
            }
            initialized = true;
        }

        private void Update() 
        {
            if (!initialized) 
            {
                Initialize();
            }
            cpuusage = 0;
            for(int i = 0; i < numcores; ++i) 
            {
                // The counter reports percent, turned here into a 0..1 fraction; a new counter's
                // first NextValue returns 0, so the first read after Initialize shows every core
                // idle.
                double value = performanceCounters[i].NextValue()/100;

                cpuusage += value;
                performanceValues[i] = value;
            }
            // Example with four cores at 50, 100, 0 and 50 percent: the fractions sum to 2, and 2
            // divided by 4 gives 0.5.
            cpuusage /= numcores;            
        }
    }
}
