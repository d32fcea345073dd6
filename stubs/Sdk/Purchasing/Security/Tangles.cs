// Stand-in for the key classes Unity IAP's obfuscator generates into UnityEngine.Purchasing.Security
// (GooglePlayTangle, AppleTangle); billing is not rebuilt, so they hold placeholder keys, not a store's.
using System.Text;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// The Google Play public key the validator is given.
    /// </summary>
    public class GooglePlayTangle
    {
        private static readonly byte[] _data = Encoding.ASCII.GetBytes("stand-in google play key");

        public static byte[] Data()
        {
            return (byte[])_data.Clone();
        }
    }

    /// <summary>
    /// The Apple root certificate the validator is given.
    /// </summary>
    public class AppleTangle
    {
        private static readonly byte[] _data = Encoding.ASCII.GetBytes("stand-in apple root certificate");

        public static byte[] Data()
        {
            return (byte[])_data.Clone();
        }
    }
}
