// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated tangle classes: the tangle data holds no key, so the validator can verify no receipt and refuses every one with IAPSecurityException.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] m_GooglePublicKey;
        readonly byte[] m_AppleRootCertificate;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            m_GooglePublicKey = googlePublicKey;
            m_AppleRootCertificate = appleRootCert;
        }

        // A receipt is valid only if it is signed with the store's key; with no key nothing can
        // be verified.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("Receipt not verified: the validator holds no key (" + m_GooglePublicKey.Length + " Google key bytes, " + m_AppleRootCertificate.Length + " Apple certificate bytes)");
        }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
