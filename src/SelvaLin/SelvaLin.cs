/*
 * Holds global session state for the backend client: the per-provider auth objects, the session id
 * and token from the server, and the result of the last connectivity test. Init waits for
 * connectivity, then starts Google Play sign-in, marks itself initialised, loads the device id and
 * asks SelvaLinCall to authenticate. SelvaLinCall writes the session id and token through
 * SetSession and SetHsToken; InvalidateUser and Signout clear them, so the next call authenticates
 * again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace SelvaLin
{
    public static class SelvaLin
    {
        /// <summary>
        /// deviceId, googlePlay and googleLicenseAuth are added to authentication requests when
        /// non-null and successful; the other objects are only held here and cleared by Signout.
        /// </summary>
        public static ItunesReceipt.Receipt receipt;
        public static GameCenter.GameCenterAuth gameCenter;
        public static GooglePlay.GooglePlayAuth googlePlay;
        public static GooglePlayAppLicense.GoogleLicenseAuth googleLicenseAuth;
        public static FirebaseManager.FirebaseAuthObj firebaseAuth;
        public static DeviceID.DeviceAuth deviceId;

        /// <summary>
        /// Stays false until the connectivity test succeeds, so each Init call in the meantime
        /// starts its own test.
        /// </summary>
        public static bool isInited { get; private set; }
        public static string sessionID { get; private set; }
        
        public static string hsToken { get; private set; }

        public static bool InternetFailed { get; private set; }
        public static bool DidTestInternet { get; private set; }

        public static void Init()
        {
            if(isInited)
            {
                return;
            }

            if (SelvaLinSettings.instance.IsVerbose)
            {
                D.Log("Init SelvaLin, wait for internet");
            }
            // forceRetry true makes the test run again even when an earlier one passed.
            WaitForInternet((bool hasInternet) =>
            {
                if (!hasInternet)
                {
                    D.Err("Cannot init SelvaLin because there is no internet connection");
                    return;
                }

                GooglePlay.GetGooglePlayAuth();
                isInited = true;
                // The device id is set before Authenticate so the auth request can include it;
                // Google Play sign-in is only activated here, so its token is not yet available
                // for this request.
                DeviceID.GetDeviceAuth();
                SelvaLinCall.Authenticate();
            }, true);
        }

        public static void SetSession(string sid)
        {
            sessionID = sid;
        }

        public static void SetHsToken(string token)
        {
            hsToken = token;
        }

        /// <summary>
        /// Leaves deviceId in place for the next authentication; clearing isInited makes the next
        /// SelvaLinCall.Call run Init again.
        /// </summary>
        public static void Signout()
        {
            isInited = false;
            sessionID = string.Empty;
            hsToken = string.Empty;

            receipt = null;
            gameCenter = null;
            googlePlay = null;
            googleLicenseAuth = null;
            firebaseAuth = null;
        }

        /// <summary>
        /// Calls back synchronously only when an earlier test passed and no retry is forced;
        /// otherwise the answer comes from a coroutine on a later frame.
        /// </summary>
        public static void WaitForInternet(Action<bool> callback, bool forceRetry = false)
        {
            if(!forceRetry && !InternetFailed && DidTestInternet)
            {
                callback.Invoke(true);
            }
            else
            {
                CoroutineHelper.instance.StartCoroutine(WaitForInternetRoutine(callback, forceRetry));
            }
        }

        private static IEnumerator WaitForInternetRoutine(Action<bool> callback, bool forceRetry = false)
        {
            if (!forceRetry && !InternetFailed && DidTestInternet)
            {
                callback.Invoke(true);
                yield break;
            }

            // Up to three requests: a well-known public host, then the configured server twice;
            // the first one without an error marks the test passed.
            WWW www = new WWW("https://google.com");
            yield return www;


            if (string.IsNullOrEmpty(www.error))
            {
                InternetFailed = false;
                DidTestInternet = true;

                callback.Invoke(true);
                yield break;
            }
            else
            {
                D.Err("WWW ERROR: " + www.error);

                www = new WWW(SelvaLinSettings.instance.Server);
                yield return www;


                if (string.IsNullOrEmpty(www.error))
                {
                    InternetFailed = false;
                    DidTestInternet = true;
                    callback.Invoke(true);
                    yield break;
                }
                else
                {
                    D.Err("WWW ERROR: " + www.error);

                    www = new WWW(SelvaLinSettings.instance.Server);
                    yield return www;

                    if (string.IsNullOrEmpty(www.error))
                    {
                        InternetFailed = false;
                        DidTestInternet = true;
                        callback.Invoke(true);
                        yield break;
                    }
                    else
                    {
                        D.Err("WWW ERROR: " + www.error);
                       
                        D.Err("Failed all attemtps to connect to internet");

                        // Both flags are set, so later WaitForInternet calls without forceRetry
                        // test again instead of reporting success.
                        DidTestInternet = true;
                        InternetFailed = true;
                        callback(false);
                    }
                }

            }
        }

        public static void InvalidateUser()
        {
            hsToken = string.Empty;
            sessionID = string.Empty;
        }

        /// <summary>
        /// Reverses the string by swapping characters from both ends with three XORs, e.g. abcd
        /// becomes dcba; the middle character of an odd length stays put, and null returns null.
        /// </summary>
        public static string rxor(string s)
        {
            if (s == null) return null;
            char[] arr = s.ToCharArray();
            for (int j = s.Length - 1, i = 0; i < j; i++, j--)
            {
                arr[i] ^= arr[j];
                arr[j] ^= arr[i];
                arr[i] ^= arr[j];
            }
            return new string(arr);
        }

        public static void UpdateUserData(string data)
        {
            UpdateUserData(string.Empty, data);
        }

        public static void UpdateUserData(string path, string data)
        {
        }

        public static void UpdateUserField(string path, string value)
        {
        }

        public static void GetUserData(Action<string> callback = null)
        {
            GetUserData(string.Empty, callback);
        }

        /// <summary>
        /// Invokes the callback, if given, with an empty string for any path.
        /// </summary>
        public static void GetUserData(string path, Action<string> callback = null)
        {            
            if (callback != null)
            {
                callback.Invoke(string.Empty);
            }
        }
    }
}
