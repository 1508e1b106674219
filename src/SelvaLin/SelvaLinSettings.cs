/*
 * Project-wide settings asset for the SelvaLin client, loaded from a Resources folder on first
 * access of instance and cached in a static field. It chooses between the staging and production
 * server URL and sets the retry count and verbosity that the other SelvaLin classes read. It also
 * holds on/off switches for each platform service.
 */
using UnityEngine;

namespace SelvaLin
{
    /// <summary>
    /// Settings loaded from Resources/SelvaLinSettings. Retries is the number of extra attempts
    /// after the first 401.
    /// </summary>
    public class SelvaLinSettings : ExposedScriptableObject
    {
        public int Retries = 5;

        /// <summary>
        /// Editor location of the asset; the load in instance uses only the resource name.
        /// </summary>
        public const string ASSET_PATH = "Assets/SelvaLin/Resources/SelvaLinSettings.asset";

        public bool useStaging;
        public bool IsDebug;
        public bool IsVerbose = false;
        public string productionServer = string.Empty;
        public string stagingServer = string.Empty;

        public bool UseDeviceID = true;

        [Header("iOS and Android")]
        public bool UseIap = true;

        [Header("iOS & tvOS")]
        public bool UseGameCenter = true;
        public bool UseReceiptValidation = true;
        public bool UseOnDemandResources = true;

        [Header("Google Play")]
        public bool UseGooglePlayGameServices = true;
        public bool UseLicenseVerification = true;

        [Header("Firebase")]
        public bool UseFirebase = true;
        public bool UseFirebaseLinks = true;
        public bool UseFirebaseMessaging = true;

        public string StoragePath = string.Empty;
        
        /// <summary>
        /// useStaging picks stagingServer, otherwise productionServer; both default to empty.
        /// </summary>
        public string Server
        {
            get
            {
                return (useStaging ? stagingServer : productionServer);
            }
        }

        private static SelvaLinSettings _instance;

        /// <summary>
        /// Reading instance inside the log message is what loads the asset; when it is already
        /// loaded, nothing is logged.
        /// </summary>
        public static void Init()
        {
            if(_instance == null)
            {
                D.Log("Inited SelvaLin settings: " + instance);
            }
        }

        /// <summary>
        /// Returns null when no asset named SelvaLinSettings is in a Resources folder. Callers read
        /// members from it without checking for null.
        /// </summary>
        public static SelvaLinSettings instance
        {

            get
            {
                if (_instance != null)
                    return _instance;

                // After a failed load _instance stays null, so every later read tries
                // Resources.Load again.
                if (_instance == null)
                    _instance = Resources.Load("SelvaLinSettings") as SelvaLinSettings;

                return _instance;
            }
        }
    }
}
