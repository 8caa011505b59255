/*
 * Holds process-wide static state and small helpers. It keeps shared instances of the info and
 * command classes that other code reaches through this class, debug settings, a user-agent table
 * for HTTP requests, a string truncator and temperature converters. The static instances are
 * created when the class is first touched; Tray's Version item and RESTClient's agent string both
 * come through here.
 */
using System;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Net.NetworkInformation;

namespace melriza
{
    public class Utilities
    {
        public enum BrowserUserAgent 
        {
            IE11Win7,
            IE11Win8,
            IE11Win10,
            IE11Server2008,
            Firefox,
            Chrome,
        }


        // Public Variables
        public static SystemInfo systeminfo = new SystemInfo();
        /// <summary>
        /// CPUInfo and MemoryInfo keep their counters inside these single instances, so repeated
        /// reads through them reuse the same counters.
        /// </summary>
        public static MemoryInfo memoryinfo = new MemoryInfo();
        public static CPUInfo cpuinfo = new CPUInfo();
        public static Commands commands = new Commands();
        public static NetworkInfo networkinfo = new NetworkInfo();
        public static ProgramInfo programinfo = new ProgramInfo();
        public static DebugConsole console = new DebugConsole();
        public static int debuglevel = 2;
        public static bool showdebugconsole = true;
        public static BrowserUserAgent browseruseragent = BrowserUserAgent.IE11Win7;
        public static object lock1 = new Object();

        public static string[] GetColorNames()
        {
            // Returns every KnownColor member name, system colors included.
            return System.Enum.GetNames(typeof(System.Drawing.KnownColor));
        }

        public static Visibility SetVisibility(Visibility truevalue, Visibility falsevalue, bool value)
        {
            if (value)
            {
                return truevalue;
            }
            else
            {
                return falsevalue;
            }
        }

        public static string TruncateDot(string str, int maxlen)
        {
            // Example: maxlen 200 and a 300-character string give the first 199 characters plus
            // "...", 202 characters in all; a null string throws.
            if (str.Length > maxlen)
            {
                return str.Substring(0, maxlen - 1) + "...";
            }
            return str;
        }

        public static string GetUserAgent(BrowserUserAgent agent) 
        {
            string agentstring = null;
            // Each enum member has its own string; the default branch runs only for values outside
            // the enum, such as a cast integer.
            switch (agent)
            {

                case BrowserUserAgent.Chrome:
                    agentstring = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/40.0.2214.93 Safari/537.36";
                    break;
                case BrowserUserAgent.Firefox:
                    agentstring = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:34.0) Gecko/20100101 Firefox/34.0";
                    break;
                case BrowserUserAgent.IE11Win7:
                    agentstring = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
                    break; 
                case BrowserUserAgent.IE11Win8:
                    agentstring = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.3; WOW64; Trident/8.0; .NET4.0E; .NET4.0C; Tablet PC 2.0)";
                    break;
                case BrowserUserAgent.IE11Win10:
                    agentstring = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.4; WOW64; Trident/8.0; Touch; .NET4.0E; .NET4.0C; Tablet PC 2.0)";
                    break;
                case BrowserUserAgent.IE11Server2008:
                    agentstring = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.0; Trident/5.0)";
                    break;
                default:
                    agentstring = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.3; en-US)";
                    break;
            }
            return agentstring;
        }

        // Temp Functions 
        public int FarenheitToCelsius(int degreesfarenheit)
        {
            // The subtraction and multiplication stay in int, and dividing by 9.0 makes the result
            // double. Example: 100°F gives 68*5/9.0 = 37.78, rounded to 38. Math.Round sends exact
            // halves to the even neighbour. These two are instance methods, so they need a
            // Utilities object.
            double temp = ((degreesfarenheit - 32) * 5) / 9.0;
            return (int)Math.Round(temp);
        }

        public int CelsiusToFarenheit(int degreescelsius)
        {
            // Example: 37°C gives 333/5.0 + 32 = 98.6, rounded to 99.
            double temp = ((degreescelsius * 9) / 5.0) + 32;
            return (int)Math.Round(temp);
        }
    }
}
