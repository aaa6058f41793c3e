using System;
using System.Text;

namespace EvveRix.MyRegistration
{
    /// <summary>
    /// The keyed encoding the settings are kept in, so no PIN, date or code is stored as plain
    /// text. The first byte checks the rest, so text that Hash did not make is refused.
    /// </summary>
    public class MyRegistration
    {
        private const string stKey = "EvveRix.co.uk";

        private static byte myKeyByte(int i)
        {
            return (byte)(stKey[i % stKey.Length] + i);
        }

        public string Hash(string stText)
        {
            if (stText.Length == 0)
            {
                return "";
            }
            byte[] myBytes = Encoding.UTF8.GetBytes(stText);
            byte[] myHash = new byte[myBytes.Length + 1];
            byte inCheck = 0;
            for (int i = 0; i < myBytes.Length; i++)
            {
                inCheck = (byte)(inCheck * 31 + myBytes[i]);
                myHash[i + 1] = (byte)(myBytes[i] ^ myKeyByte(i));
            }
            myHash[0] = inCheck;
            return Convert.ToBase64String(myHash);
        }

        public string UnHash(string stHash)
        {
            if (stHash.Length == 0)
            {
                return "";
            }
            byte[] myHash = Convert.FromBase64String(stHash);
            byte[] myBytes = new byte[myHash.Length - 1];
            byte inCheck = 0;
            for (int i = 0; i < myBytes.Length; i++)
            {
                myBytes[i] = (byte)(myHash[i + 1] ^ myKeyByte(i));
                inCheck = (byte)(inCheck * 31 + myBytes[i]);
            }
            if (myBytes.Length == 0 || inCheck != myHash[0])
            {
                throw new FormatException("Not a hash made by Hash");
            }
            return Encoding.UTF8.GetString(myBytes);
        }
    }
}
