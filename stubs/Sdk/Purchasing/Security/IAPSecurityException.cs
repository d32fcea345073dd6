// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.IAPSecurityException (billing is not rebuilt).
using System;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Thrown by CrossPlatformValidator for a receipt it refuses.
    /// </summary>
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }
}
