/*
 * Plain data record for one monitored network device, holding its settings, latest status text and
 * state as public fields with defaults. The method and lookup choices are stored as ints, so
 * readers cast them back to UpdateMethod and LookupMethod.
 */
namespace melriza

{
public class NetworkDeviceItem
   {
   public enum DeviceState
      {
      Up,
      Down,
      Checking
      };

   public enum LookupMethod
      {
      DNS,
      IP
      };

   public enum UpdateMethod
      {
      Ping,
      HTTP,
      HTTPS,
      TCP,
      SNMP
      }
      
   public bool isupdating = false;
   
   public string title = "";
   public string status = "Initializing...";
   public string registryname = "";
   public string host = "";
   public string page = "";
   public string ipv4 = "";
   public string time = "";
   public string timeprefix = "";
   public string error = "";
   
   public bool success = false;
   
   public int frequency = 10;
   public int ttl = 128;
   public int timeout = 1500;
   public int port = 0;
   public int method = (int) UpdateMethod.Ping;
   public int lookup = (int) LookupMethod.DNS;
   
   public bool enabled = true;
   
   /// <summary>
   /// Starts as Down until a check changes it.
   /// </summary>
   public DeviceState state = DeviceState.Down;

   }
}
