/*
 * Supplies a stable device identity for backend authentication. GetDeviceAuth reuses the id saved
 * in PlayerPrefs under hs_id, or else builds one from the platform's unique identifier, falling
 * back to GenerateID, prefixes it and saves it. Either way the result goes into SelvaLin.deviceId,
 * which SelvaLinCall sends as the did field. OverrideDeviceID replaces both the held object and
 * the saved value.
 */
using System;
using UnityEngine;

namespace SelvaLin
{
    public static class DeviceID
    {
        /// <summary>
        /// Set by the first forced renewal; from then on every forceRenew request is ignored for
        /// the rest of the session, so renewal happens at most once.
        /// </summary>
        public static bool triedForceRenew = false;

        public static event Action<DeviceAuth> OnResult = delegate { };

        public static void GetDeviceAuth(bool forceRenew = false)
        {
            if (triedForceRenew)
            {
                forceRenew = false;
            }
            if (forceRenew)
            {
                triedForceRenew = true;
            }

            if (!forceRenew && PlayerPrefs.HasKey("hs_id"))
            {
                string deviceId = PlayerPrefs.GetString("hs_id");
                DeviceID.DeviceAuth devAuth = new DeviceID.DeviceAuth();
                devAuth.id = deviceId;
                devAuth.wasSuccessful = true;
                SelvaLin.deviceId = devAuth;

                if (SelvaLinSettings.instance.IsVerbose)
                {
                    D.Log("Got device id: " + deviceId);
                }

                return;
            }
            // Reached on first run or on the one permitted forced renewal; a renewal replaces the
            // saved id with a freshly derived one.
            string id = SystemInfo.deviceUniqueIdentifier;
            if (id == "n/a")
            {
                id = GenerateID();
            }
            // Keeps at most the first 60 characters before adding the 4-character prefix, so
            // stored ids are at most 64 characters; a 40-character identifier keeps all 40.
            id = "did-" + id.Substring(0, Mathf.Min(id.Length, 60));
            PlayerPrefs.SetString("hs_id", id);

            DeviceID.DeviceAuth deviceAuth = new DeviceID.DeviceAuth();
            deviceAuth.id = id;
            deviceAuth.wasSuccessful = true;
            SelvaLin.deviceId = deviceAuth;
            if (SelvaLinSettings.instance.IsVerbose)
            {
                D.Log("Got device id: " + id);
            }
        }

        public static void OverrideDeviceID(string id)
        {
            // Skips the write only when a successful id is already held and equals the new one;
            // otherwise the id is installed and persisted as given, without the did- prefix
            // GetDeviceAuth adds.
            if ((SelvaLin.deviceId != null && SelvaLin.deviceId.wasSuccessful) && id == SelvaLin.deviceId.id)
            {
                D.Warn("Tried to override to the same ID");
                return;
            }

            DeviceID.DeviceAuth deviceAuth = new DeviceID.DeviceAuth();
            deviceAuth.id = id;
            deviceAuth.wasSuccessful = true;
            SelvaLin.deviceId = deviceAuth;

            PlayerPrefs.SetString("hs_id", id);
        }

        public static string GenerateID()
        {
            var ran = new System.Random();

            System.DateTime unixTime = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
            // Seconds since the fixed instant built above; Convert.ToInt32 rounds this to a whole
            // number before it is formatted.
            double diffTime = (System.DateTime.UtcNow - unixTime).TotalSeconds;
            // Joins system language, platform, the elapsed seconds in hex and two random numbers
            // below 1000000000 in hex with dashes; 255 seconds gives FF in that slot.
            string newId = Application.systemLanguage + "-" + Application.platform + "-" + string.Format("{0:X}", System.Convert.ToInt32(diffTime)) + "-" + string.Format("{0:X}", ran.Next(1000000000));
            newId = newId + "-" + string.Format("{0:X}", ran.Next(1000000000));
            return newId;
        }

        [Serializable]
        public class DeviceAuth : AuthObject
        {
            public string id;
        }
    }
}
