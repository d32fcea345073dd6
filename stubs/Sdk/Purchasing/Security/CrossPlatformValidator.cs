// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.CrossPlatformValidator (billing is not rebuilt).
using System;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Accepts only a receipt that a paid purchase of the stand-in store produced (see StandInStore) for this
    /// app id; every other receipt is refused with IAPSecurityException.
    /// </summary>
    public class CrossPlatformValidator
    {
        private readonly byte[] _googlePublicKey;
        private readonly string _googleBundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            _googlePublicKey = googlePublicKey;
            _googleBundleId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (_googlePublicKey == null || _googlePublicKey.Length == 0)
                throw new IAPSecurityException("No Google public key to check the receipt with.");

            GooglePlayReceipt receipt = StandInStore.FindIssuedReceipt(unityIAPReceipt);
            if (receipt == null)
                throw new IAPSecurityException("Receipt was not issued by a paid purchase.");
            if (!string.Equals(receipt.packageName, _googleBundleId, StringComparison.Ordinal))
                throw new IAPSecurityException("Receipt belongs to another app: " + receipt.packageName);

            return new IPurchaseReceipt[] { receipt };
        }
    }
}
