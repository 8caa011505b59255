/*
 * Keeps per-user settings under a fixed Software subkey of HKEY_CURRENT_USER: regname is the
 * application key and reggroup an optional child group. Every access opens its key with
 * CreateSubKey, so reads also create missing keys. All values are stored as strings. The bool and
 * int writers encode to text that ReadRegistryBoolean and ReadRegistryInteger decode, and most
 * readers fall back to a caller-given default when a value is missing or unreadable.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace melriza
{
    /// <summary>
    /// Shares its name with Microsoft.Win32.Registry, which is why the system class is written out
    /// in full throughout.
    /// </summary>
    public class Registry
    {
        public string regname;
        public string reggroup;

        public Registry(string n) 
        {
            // With this constructor reggroup stays null, so CreateGroup returns null and the group
            // writers do nothing.
            regname = "Software\\Norvedor\\" + n;
        }

        public Registry(string n, string g) 
        {
            regname = "Software\\Norvedor\\" + n;
            reggroup = g;
        }

        public RegistryKey CreateRegistry()
        {
            if(regname == null) 
            {
                return null;
            }
            RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname);
            return regkey;
        }

        public void DeleteRegistry()
        {
            if(regname != null) 
            {
                try 
                {
                    // Deletes the same group subtree as DeleteGroup but swallows any exception,
                    // such as the one thrown when the key does not exist.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(regname + "\\" + reggroup);
                }
                catch { }
            }
        }

        public RegistryKey CreateGroup()
        {
            if(regname == null || reggroup == null) 
            {
                return null;
            }
            RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup);
            return regkey;
        }

        public void DeleteGroup()
        {
            if(regname != null && reggroup != null) 
            {
                // Unlike DeleteRegistry, errors propagate here; DeleteSubKeyTree throws
                // ArgumentException when the group key is absent.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(regname + "\\" + reggroup);
            }
        }

        public string[] GetSubKeys() 
        {
            // Lists the group's child key names, creating the group key if it is missing, so a new
            // group yields an empty array.
            using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup))
            {
                return regkey.GetSubKeyNames();
            }
        }

        public void WriteBaseRegistry(string field, string value)
        {
            if(regname != null && field != null) 
            {
                using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname))
                {
                    regkey.SetValue(field, value);
                }
            }
        }

        public string ReadBaseRegistry(string field) 
        {
            try 
            {
                using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname))
                {
                    // A missing value comes back as null directly; a non-string value such as a
                    // DWORD makes the cast throw, which the catch also turns into null.
                    return (string)regkey.GetValue(field);
                }
            }
            catch { }
            return null;
        }

        public void WriteRegistry(string field, string value)
        {
            if(regname != null && reggroup != null && field != null) 
            {
                using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup))
                {
                    regkey.SetValue(field, value);
                }
            }
        }

        public void WriteRegistry(string field, bool value)
        {
          
            if(value == false)
            {
                // Booleans are stored as "0" or "1"; ReadRegistryBoolean reads any stored text
                // other than "0" as true.
                WriteRegistry(field, "0");
            }
            else
            {
                WriteRegistry(field, "1");
            }
        }

        public void WriteRegistry(string field, int value)
        {
            // Stored as decimal text, so 42 becomes "42", which ReadRegistryInteger parses back.
            WriteRegistry(field, value.ToString());
        }

        public string ReadRegistryString(string field, string defaultvalue) 
        {
            string temp = defaultvalue;
            try 
            {
                using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup))
                {
                    // A non-string value makes the cast throw, and the catch maps that to the
                    // default.
                    temp = (string)regkey.GetValue(field);
                }
                if(temp == null) 
                {
                    temp = defaultvalue;
                }
            }
            catch 
            {
                temp = defaultvalue;
            }
            return temp;
        }

        public int ReadRegistryInteger(string field, int defaultvalue) 
        {
            int temp = defaultvalue;
            try 
            {
                using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup))
                {
                    if(regkey == null) 
                    {
                        temp = defaultvalue;
                    }
                    else 
                    {
                        // A missing value passes null to int.Parse, which throws, and non-numeric
                        // text fails the same way; both yield defaultvalue. Example: "42" gives
                        // 42, "abc" gives the default.
                        temp = int.Parse((string)regkey.GetValue(field));
                    }
                }
            }
            catch 
            {
                temp = defaultvalue;
            }
            return temp;
        }


        public bool ReadRegistryBoolean(string field, bool defaultvalue)
        {
            bool temp = defaultvalue;
            string str;
            // There is no try here, so registry or cast errors reach the caller, unlike the other
            // group readers.
            using (RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regname + "\\" + reggroup))
            {
                str = (string)regkey.GetValue(field);
            }
            if (str == null)
            {
                temp = defaultvalue;
            }
            else
            {     
                // Only the exact text "0" reads as false; stored text such as "false" or "no"
                // reads as true.
                if(str.Equals("0"))
                {
                    temp = false;
                }
                else 
                {
                    temp = true;
                }
            }
            return temp;            
        }
    }
}
