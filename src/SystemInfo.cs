/*
 * Supplies display strings and values about the machine, the clock, power and uptime. Each
 * property is computed fresh on every read from Environment, DateTime.Now, WMI, performance
 * counters or Windows Forms power status. Nothing is cached, so the WMI-backed and counter-backed
 * properties cost a query or counter set-up per read. Uptime comes in three forms: from the tick
 * count, from the WMI last boot time and from the System Up Time counter.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Windows.Forms;


namespace melriza
{
    public class SystemInfo
    {
        // Rudimentary System Information Class

        public string OSVersion
        {
            get
            {
                // Also serves as the fallback for OSFriendlyName when WMI returns no row.
                return Environment.OSVersion.ToString();
            }
        }

        public string OSFriendlyName
        {
            get
            {
                const char copyright = '©';
                const char registered = '®';

                string rString = OSVersion;
                // Runs a WMI query on every get, so the call is slow if made every tick.
                // We should only get one item, so only go through once
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject obj in results)
                {

                    // Trademark marks are stripped before the naming rules run, and the rules are
                    // plain substring replacements applied in order.
                    rString = obj["Caption"].ToString();
                    rString = rString.Replace(",", "");
                    rString = rString.Replace(copyright.ToString(), "");
                    rString = rString.Replace(registered.ToString(), "");
                    rString = rString.Replace("Evaluation", "Eval");
                    // Example: "Microsoft(R) Windows(R) Server 2003" becomes "Microsoft Windows
                    // Server 2003", then "Windows Server 2003" once "Microsoft " is removed, then
                    // "Win 2K3".
                    rString = rString.Replace("Microsoft(R)", "Microsoft");
                    rString = rString.Replace("Windows(R)", "Windows");
                    rString = rString.Replace("Microsoft ", "");
                    rString = rString.Replace("Windows Server 2000", "Win 2K");
                    rString = rString.Replace("Windows Server 2003", "Win 2K3");
                    rString = rString.Replace("Windows Server 2008", "Win 2K8");
                    // A substring match, so a caption containing "Windows 8.1" becomes "Win 8.1".
                    rString = rString.Replace("Windows 8", "Win 8");
                    rString = rString.Replace("Windows 7", "Win 7");
                    break;

                }
                return rString;

            }
        }

        public string MachineName
        {
            get 
            {
                return Environment.MachineName;
            }
        }

        public string ShortDateTime 
        {
            get 
            {
                return DateTime.Now.ToShortDateString();
            }
        }

        public string LongDateTime
        {
            get
            {
                return DateTime.Now.ToLongDateString();
            }
        }

        public string MediumDateTime
        {
            get
            {
                string strDate = DateTime.Now.ToLongDateString();
                // The long date uses the current culture's pattern while the names matched are
                // English, so in other cultures nothing is replaced and the full string comes
                // back; May needs no change because its name is already three letters.
                switch(DateTime.Now.Month) 
                {
                    case 1:
                        return strDate.Replace("January", "Jan");
                    case 2:
                        return strDate.Replace("February","Feb");
                    case 3:
                        return strDate.Replace("March", "Mar");
                    case 4:
                        return strDate.Replace("April", "Apr");
                    case 5:
                        return strDate;
                    case 6:
                        return strDate.Replace("June", "Jun");
                    case 7:
                        return strDate.Replace("July", "Jul");
                    case 8:
                        return strDate.Replace("August", "Aug");
                    case 9:
                        return strDate.Replace("September", "Sep");
                    case 10:
                        return strDate.Replace("October", "Oct");
                    case 11:
                        return strDate.Replace("November","Nov");
                    case 12:
                        return strDate.Replace("December","Dec");
                }
                return strDate;
            }
        }

        public string CurrentTimeZone
        {
            get
            {
                // Clearing the cached zone data picks up a time-zone change made while the program
                // runs.
                TimeZoneInfo.ClearCachedData();
                TimeZoneInfo tzi = TimeZoneInfo.Local;
                // The daylight name is returned only while daylight saving is in effect now;
                // otherwise the standard name is returned.
                if (tzi.IsDaylightSavingTime(DateTime.Now))
                {
                    return tzi.DaylightName;
                }
                return tzi.StandardName;
            }
        }

        public string AMPM
        {
            get
            {

                // Hours 0 to 11 count as AM and 12 to 23 as PM, the same split IsAM uses.
                if (DateTime.Now.Hour < 12)
                {
                    return "AM";
                }
                else
                {
                    return "PM";
                }
            }
        }

        public bool IsAM
        {
            get
            {

                if (DateTime.Now.Hour < 12)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string MilitaryTime
        {
            get
            {
                // Each part is padded to two digits, so 9:05:07 in the morning gives "09:05:07".
                return DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
            }
        }

        public string CivilianTime
        {
            get
            {
                int hour = DateTime.Now.Hour;
                // 0h becomes "12" and 12h stays "12", so midnight and noon both show as 12.
                if (hour > 12)
                {
                    // Example: 15h becomes 3 and is shown as "03".
                    hour -= 12;
                }
                else if (hour == 0)
                {
                    hour = 12;
                }
                return hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
            }
        }

        public string BatteryStatus
        {
            get 
            {
                // BatteryLifePercent is a fraction from 0 to 1, scaled here to percent.
                double percentage = SystemInformation.PowerStatus.BatteryLifePercent * 100;
                // "Plugged In" needs both a full battery and line power; on line power below 100
                // the text shows the charge level instead.
                if (percentage == 100 && SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online)
                {
                    return "Plugged In";
                }
                else if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online)
                {
                    return "Charging:  " + percentage.ToString("F2") + "%";
                }
                else 
                {
                    return "Discharging:  " + percentage.ToString("F2") + "%";
                }
            }
        }

        public DateTime UpTime
        {
            get
            {
                DateTime startTime = new DateTime();
                // TickCount turns negative after about 24.9 days; masking the sign bit keeps the
                // value non-negative, so the result lies within about 24.9 days after year 1,
                // January 1.
                return startTime.AddMilliseconds((System.Environment.TickCount & Int32.MaxValue));
            }
        }

        public string UpTimeString
        {
            get
            {
                DateTime t = UpTime;
                // DayOfYear starts at 1, so subtracting 1 gives whole days. Example: 90,061,000 ms
                // gives "1d  1h  1m  1s".
                string days =   (t.DayOfYear-1).ToString() + "d  " ;
                string hours =  t.Hour.ToString() + "h  " ;
                string minutes = t.Minute.ToString() + "m  " ;
                string seconds = t.Second.ToString() + "s";
                return days + hours + minutes + seconds;
            }
          
        }

        public DateTime WMILastBootTime
        {
            get
            {
                // If the query returns no row, the current time is returned as the boot time.
                DateTime dt = DateTime.Now;

                SelectQuery query = new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject managedObject in results)
                {
                    // WMI gives the time as a DMTF datetime string, which
                    // ManagementDateTimeConverter turns into a local DateTime; if several rows
                    // came back, the last would win.
                    dt = ManagementDateTimeConverter.ToDateTime(managedObject.Properties["LastBootUpTime"].Value.ToString());
                }
                return dt;
            }
        }

        public TimeSpan PerformaceCounterUpTime
        {
            get
            {
                using (PerformanceCounter uptime = new PerformanceCounter("System", "System Up Time"))
                {
                    // The first NextValue primes a new counter and is discarded; the second
                    // reading, in seconds, is returned.
                    uptime.NextValue();
                    return TimeSpan.FromSeconds(uptime.NextValue());
                }
            }
        }

    }
}
