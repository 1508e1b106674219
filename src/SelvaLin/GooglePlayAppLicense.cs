/*
 * Holds state for Google Play license verification: the license response code, message and
 * signature that SelvaLinCall sends as the lvl field when successful, plus the package name,
 * base64 public key parts and RSA parameters used for checking a license.
 */
using System.Security.Cryptography;
using SelvaLin;
using UnityEngine;

namespace SelvaLin
{
    public static class GooglePlayAppLicense
    {
        public class GoogleLicenseAuth : AuthObject
        {
            public int response;
            public string message;
            public string signature;
        }

        const float minLicenseTryWait = 10f;
        private static TextAsset ServiceBinder;
        private static AndroidJavaObject m_Activity;
        private static AndroidJavaObject m_LVLCheckType;
        private static Coroutine waitRoutine;        

        private static string m_PackageName;
        private static string m_PublicKey_Base64 = string.Empty;
        private static string m_PublicKey_Modulus_Base64 = string.Empty;
        private static string m_PublicKey_Exponent_Base64 = string.Empty;

        private static float lastLicenseTry = 0f;
        private static RSAParameters m_PublicKey = default(RSAParameters);
        private static AndroidJavaObject m_LVLCheck = null;

        public static void GetLicenseData(string nonce)
        {

        }
    }
}
