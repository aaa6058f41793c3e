using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace EvveRix.MyRegistry
{
    /// <summary>
    /// The settings store over the registry. Keys are handed out as numeric handles: 0 means the
    /// key could not be opened. A DWORD is written as a one-character string whose character
    /// code is the number.
    /// </summary>
    public class MyRegistry
    {
        private Dictionary<uint, RegistryKey> myKeys = new Dictionary<uint, RegistryKey>();
        private uint inLastHandle = 0;

        private static RegistryKey myRoot(string stRoot)
        {
            if (stRoot == "HKCR")
            {
                return Registry.ClassesRoot;
            }
            return Registry.LocalMachine;
        }

        public uint OpenKey(string stRoot, string stPath)
        {
            // The program's paths start with a backslash, which the registry refuses.
            RegistryKey myKey = myRoot(stRoot).OpenSubKey(stPath.TrimStart('\\'), true);
            if (myKey == null)
            {
                return 0;
            }
            lock (myKeys)
            {
                inLastHandle++;
                myKeys[inLastHandle] = myKey;
                return inLastHandle;
            }
        }

        public void CreateKey(string stRoot, string stPath)
        {
            myRoot(stRoot).CreateSubKey(stPath.TrimStart('\\')).Close();
        }

        private RegistryKey myGetKey(uint inHandle)
        {
            lock (myKeys)
            {
                return myKeys[inHandle];
            }
        }

        /// <summary>
        /// An absent value reads as 0.
        /// </summary>
        public int ReadDWord(uint inHandle, string stName)
        {
            return Convert.ToInt32(myGetKey(inHandle).GetValue(stName, 0));
        }

        /// <summary>
        /// An absent value reads as "".
        /// </summary>
        public string ReadString(uint inHandle, string stName)
        {
            return Convert.ToString(myGetKey(inHandle).GetValue(stName, ""));
        }

        public void WriteString(uint inHandle, string stName, string stType, string stValue)
        {
            if (stType == "REG_DWORD")
            {
                myGetKey(inHandle).SetValue(stName, (int)stValue[0], RegistryValueKind.DWord);
            }
            else
            {
                myGetKey(inHandle).SetValue(stName, stValue, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Closing 0 or a handle already closed does nothing.
        /// </summary>
        public void CloseKey(uint inHandle)
        {
            RegistryKey myKey;
            lock (myKeys)
            {
                if (!myKeys.TryGetValue(inHandle, out myKey))
                {
                    return;
                }
                myKeys.Remove(inHandle);
            }
            myKey.Close();
        }
    }
}
