using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace EvveRix.MyRegistry
{
    /// <summary>
    /// The settings store over the registry. Keys are handed out as numeric handles: 0 means the
    /// key could not be opened. A DWORD is written as a one-character string whose character
    /// code is the number. Each read or write opens the key for itself alone, since a registry key
    /// of Mono's goes stale when another key of the same path is closed.
    /// </summary>
    public class MyRegistry
    {
        private static object myLock = new object();
        private Dictionary<uint, string[]> myKeys = new Dictionary<uint, string[]>();
        private uint inLastHandle = 0;

        private static RegistryKey myRoot(string stRoot)
        {
            if (stRoot == "HKCR")
            {
                return Registry.ClassesRoot;
            }
            return Registry.LocalMachine;
        }

        /// <summary>
        /// The program's paths start with a backslash, which the registry refuses.
        /// </summary>
        private static RegistryKey myOpen(string stRoot, string stPath, bool boWrite)
        {
            return myRoot(stRoot).OpenSubKey(stPath.TrimStart('\\'), boWrite);
        }

        /// <summary>
        /// Called under myLock.
        /// </summary>
        private RegistryKey myOpen(uint inHandle, bool boWrite)
        {
            string[] stKey = myKeys[inHandle];
            return myOpen(stKey[0], stKey[1], boWrite);
        }

        public uint OpenKey(string stRoot, string stPath)
        {
            lock (myLock)
            {
                using (RegistryKey myKey = myOpen(stRoot, stPath, false))
                {
                    if (myKey == null)
                    {
                        return 0;
                    }
                }
                inLastHandle++;
                myKeys[inLastHandle] = new string[] { stRoot, stPath };
                return inLastHandle;
            }
        }

        public void CreateKey(string stRoot, string stPath)
        {
            lock (myLock)
            {
                myRoot(stRoot).CreateSubKey(stPath.TrimStart('\\')).Close();
            }
        }

        private object myRead(uint inHandle, string stName, object oDefault)
        {
            lock (myLock)
            {
                using (RegistryKey myKey = myOpen(inHandle, false))
                {
                    return myKey.GetValue(stName, oDefault);
                }
            }
        }

        /// <summary>
        /// An absent value reads as 0.
        /// </summary>
        public int ReadDWord(uint inHandle, string stName)
        {
            return Convert.ToInt32(myRead(inHandle, stName, 0));
        }

        /// <summary>
        /// An absent value reads as "".
        /// </summary>
        public string ReadString(uint inHandle, string stName)
        {
            return Convert.ToString(myRead(inHandle, stName, ""));
        }

        public void WriteString(uint inHandle, string stName, string stType, string stValue)
        {
            lock (myLock)
            {
                using (RegistryKey myKey = myOpen(inHandle, true))
                {
                    if (stType == "REG_DWORD")
                    {
                        myKey.SetValue(stName, (int)stValue[0], RegistryValueKind.DWord);
                    }
                    else
                    {
                        myKey.SetValue(stName, stValue, RegistryValueKind.String);
                    }
                }
            }
        }

        /// <summary>
        /// Closing 0 or a handle already closed does nothing.
        /// </summary>
        public void CloseKey(uint inHandle)
        {
            lock (myLock)
            {
                myKeys.Remove(inHandle);
            }
        }
    }
}
