/*
 * Sends form posts to the SelvaLin server and keeps the client authenticated. Call ensures
 * initialisation and a form, then runs CallRoutine as a coroutine; calls not marked important
 * queue behind isCalling so they run one at a time. Authenticating adds the auth flag and base64
 * credentials to the form. A 401, from the transport or in the parsed body, clears the session and
 * retries with authentication up to Retries extra times. WaitForAuth lets callers wait until a
 * session id exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Hyper.ABTest;

namespace SelvaLin
{
    [Serializable]
    public class AuthObject
    {
        /// <summary>
        /// wasSuccessful decides whether SelvaLinCall sends the object; errorCode and errorMessage
        /// are NonSerialized, so JsonUtility leaves them out of Base64.
        /// </summary>
        public bool wasSuccessful = false;
        public string token;
        [NonSerialized]
        public int errorCode;        
        [NonSerialized]
        public string errorMessage;
        public string Base64
        {
            get
            {
                // Overwrites token with the current server token on every read, so the encoded
                // JSON carries the latest hsToken; a DeviceAuth encodes its id, wasSuccessful and
                // token.
                token = SelvaLin.hsToken;
                string json = JsonUtility.ToJson(this);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            }
        }
    }
    
    public static class SelvaLinCall
    {        
        /// <summary>
        /// True from when a routine starts its request until it finishes; routines not marked
        /// important wait for it to clear.
        /// </summary>
        public static bool isCalling { get; private set; }
        /// <summary>
        /// Set by Authenticate and cleared once a routine adds credentials, so repeated
        /// Authenticate calls before then produce one request.
        /// </summary>
        public static bool willAuthenticate { get; private set; }
        /// <summary>
        /// Read by WaitForAuthRoutine to wait for an authenticating request to end.
        /// </summary>
        private static bool isAuthenticating = false;

        public static void Call(string page = "", Action<BackendResponse> callBack = null, WWWForm form = null, bool forceAuthenticate = false, bool important = false, bool retryOnInternet = false)
        {
            if (SelvaLinSettings.instance.IsVerbose)
            {
                D.Log("Starting new call to SelvaLin");
            }

            // Init only starts its connectivity test; this call goes ahead without waiting for it.
            if (!SelvaLin.isInited)
            {
                SelvaLin.Init();
            }

            if (form == null)
            {
                form = new WWWForm();
            }

            StartCall(page, form, callBack, forceAuthenticate, important);
        }

        public static void Authenticate()
        {
            if(willAuthenticate)
            {
                return;
            }

            willAuthenticate = true;
            if(SelvaLinSettings.instance.IsVerbose)
            {
                D.Log("Starting authentication");
            }
            // important lets this request bypass the queue behind isCalling.
            Call(forceAuthenticate: true, important: true);
        }

        private static void StartCall(string page, WWWForm form, Action<BackendResponse> callBack = null, bool authenticate = false, bool important = false, int attempt = 0)
        {
            CoroutineHelper.instance.StartCoroutine(CallRoutine(page, form, callBack, authenticate, important, attempt));
        }

        private static IEnumerator CallRoutine(string page, WWWForm form, Action<BackendResponse> callBack = null, bool authenticate = false, bool important = false, int attempt = 0)
        {
            // Important routines do not wait, so they may run while another request is in flight
            // and clear isCalling when they finish.
            if (!important)
            {
                if (isCalling && SelvaLinSettings.instance.IsVerbose)
                {
                    D.Log("Will wait for other call to complete");
                }
                while (isCalling)
                {
                    yield return null;
                }
            }           

            isCalling = true;

            // Without a session id the request carries credentials, so any call can turn into an
            // authentication.
            if (string.IsNullOrEmpty(SelvaLin.sessionID))
            {
                if (SelvaLinSettings.instance.IsVerbose)
                {
                    D.Log("No session ID, will force authentication");
                }
                authenticate = true;
            }

            if (authenticate)
            {
                isAuthenticating = true;
                form.AddField("auth", "true");
                if(SelvaLin.deviceId != null && SelvaLin.deviceId.wasSuccessful)
                {
                    D.Log("Including device id auth data");
                    form.AddField("did", SelvaLin.deviceId.Base64);
                }
                if (SelvaLin.googlePlay != null && SelvaLin.googlePlay.wasSuccessful)
                {
                    if (SelvaLinSettings.instance.IsVerbose)
                    {
                        D.Log("Including Google Play auth data");
                    }
                    form.AddField("gp", SelvaLin.googlePlay.Base64);
                }
                if(SelvaLin.googleLicenseAuth != null && SelvaLin.googleLicenseAuth.wasSuccessful)
                {
                    form.AddField("lvl", SelvaLin.googleLicenseAuth.Base64);
                }

                // Cleared when credentials are added, not when the response arrives, so
                // Authenticate can start another request while this one is in flight.
                willAuthenticate = false;
            }
            else
            {
                form.AddField("auth", "false");
            }

            WWW request = Request(page, form);
            yield return request;
            
            // WWW reports HTTP failures as error text, so a 401 is detected by substring.
            if (!string.IsNullOrEmpty(request.error) && request.error.Contains("401"))
            {
                SelvaLin.InvalidateUser();

                // attempt counts retries: with Retries at 5, attempts 0 to 4 retry, so at most six
                // requests are made.
                if(attempt < SelvaLinSettings.instance.Retries)
                {
                    if (SelvaLinSettings.instance.IsVerbose)
                    {
                        D.Warn("SelvaLin: Will retry " + request.error + " " + request.text);
                    }

                    attempt++;
                    // The retry reuses the same form and starts before isCalling is cleared; Unity
                    // runs the new coroutine up to its first yield at once, so a retry not marked
                    // important waits one frame for the flags below.
                    StartCall(page, form, callBack, true, important, attempt);

                    isCalling = false;
                    isAuthenticating = false;
                    yield break;
                }
                else
                {
                    D.Err("SelvaLin: " + request.error + " : " + request.text);
                }                

                // With retries used up, a transport 401 reports null to the callback.
                if (callBack != null)
                {
                    callBack(null);
                }

                isCalling = false;
                isAuthenticating = false;
                yield break;
            }

            // An error that comes with a body falls through to parsing so the server's message can
            // still be read.
            if (!string.IsNullOrEmpty(request.error) && string.IsNullOrEmpty(request.text))
            {
                D.Err("SelvaLin: " + request.error);
                if (callBack != null)
                {
                    callBack(null);
                }

                isCalling = false;
                isAuthenticating = false;
                yield break;
            }

            BackendResponse response = ParseResponse(request.text);

            if (response == null)
            {
                D.Err("SelvaLin: Failed to parse server response");

                if (callBack != null)
                {
                    callBack(null);
                }

                isCalling = false;
                isAuthenticating = false;
                yield break;
            }

            // Once retries are used up, the response falls through to the non-OK branch below and
            // is still passed to the callback.
            if (response.StatusCode == 401)
            {
                SelvaLin.InvalidateUser();

                if(attempt < SelvaLinSettings.instance.Retries)
                {
                    if (SelvaLinSettings.instance.IsVerbose)
                    {
                        D.Warn("SelvaLin: Will retry " + request.error + " " + request.text);
                    }
                    attempt++;
                    StartCall(page, form, callBack, true, important, attempt);

                    isCalling = false;
                    isAuthenticating = false;
                    yield break;
                }
                else
                {
                    D.Err("SelvaLin: " + request.error + " " + request.text);
                }             
            }

            if(response.StatusCode == HTTPStatusCode.OK)
            {
                if (SelvaLinSettings.instance.IsVerbose)
                {
                    D.Log("SelvaLin: " + response.StatusCode + ": " + response.message);
                }

                if (response.commands != null && response.commands.Length > 0)
                {
                    int cmdLength = response.commands.Length;
                    for (int cmdIndex = 0; cmdIndex < cmdLength; cmdIndex++)
                    {
                        // Command keys other than requestReceipt match no case and are ignored.
                        switch (response.commands[cmdIndex].key)
                        {
                            case "requestReceipt":
                                {
                                   
                                    break;
                                }                           
                        }
                    }
                }
                
            }
            else
            {
                D.Err("SelvaLin call error: " + response.StatusCode + ": " + response.message + ", " + response.sid + ", " + response.token);
            }            

            // Flags are cleared before the callback, so the callback may start another call
            // without waiting.
            isAuthenticating = false;
            isCalling = false;

            if (callBack != null)
            {
                callBack(response);
            }
        }

        public static void WaitForAuth(Action<bool> callback)
        {
            if(!string.IsNullOrEmpty(SelvaLin.sessionID))
            {
                callback.Invoke(true);
            }
            else
            {
                CoroutineHelper.instance.StartCoroutine(WaitForAuthRoutine(callback));
            }
        }

        /// <summary>
        /// Waits up to 15 seconds for an authentication already running; if there is still no
        /// session, it forces its own authenticating request and reports whether a session id
        /// exists afterwards.
        /// </summary>
        private static IEnumerator WaitForAuthRoutine(Action<bool> callback)
        {
            if (!string.IsNullOrEmpty(SelvaLin.sessionID))
            {
                callback.Invoke(true);
                yield break;
            }

            float startTime = Time.time;
            D.Log("Will wait for auth");
            // Ends at once when nothing is authenticating; Time.time is scaled time, so the limit
            // stretches when timeScale is lowered.
            while (isAuthenticating && Time.time - startTime < 15f)
            {
                yield return null;
            }

            if(!string.IsNullOrEmpty(SelvaLin.sessionID))
            {
                callback.Invoke(true);
                yield break;
            }

            SelvaLinCall.Call(callBack: (BackendResponse response) => {

                if (!string.IsNullOrEmpty(SelvaLin.sessionID))
                {
                    callback.Invoke(true);
                }
                else
                {
                    callback.Invoke(false);
                }
            }, 
            forceAuthenticate: true, 
            important: true);
        }        

        /// <summary>
        /// Copies the form body and headers, then sets header Api to 1 and adds SessionID, Token
        /// and P from the current session, token and page, leaving out any that are empty.
        /// </summary>
        private static WWW Request(string page, WWWForm form)
        {
            if (SelvaLinSettings.instance.IsVerbose)
            {
                D.Log("Making request to " + SelvaLinSettings.instance.Server);
            }

            byte[] rawData = form.data;
            Dictionary<string, string> header = form.headers;
            header["Api"] = "1";
            if (!string.IsNullOrEmpty(SelvaLin.sessionID))
            {
                header["SessionID"] = SelvaLin.sessionID;       
            }
            if (!string.IsNullOrEmpty(SelvaLin.hsToken))
            {
                header["Token"] = SelvaLin.hsToken;
            }            
            if (!string.IsNullOrEmpty(page))
            {
                header["P"] = page;
            }

            return new WWW(SelvaLinSettings.instance.Server, rawData, header);
        }

        /// <summary>
        /// Parses twice when needed: first as BackendResponse to read type, then again as
        /// LevelResponseData for type 1 or LevelListData for type 2, so the object returned matches
        /// the payload.
        /// </summary>
        private static BackendResponse ParseResponse(string jsonString)
        {
            if (SelvaLinSettings.instance.IsVerbose)
            {
                D.Log(jsonString);
            }

            BackendResponse newRes;
            try
            {
                newRes = JsonUtility.FromJson<BackendResponse>(jsonString);
                if (newRes != null && newRes.type == 1)
                {
                    newRes = JsonUtility.FromJson<LevelResponseData>(jsonString);
                }
                else if(newRes != null && newRes.type == 2)
                {
                    newRes = JsonUtility.FromJson<LevelListData>(jsonString);
                }
            }
            catch (ArgumentException)
            {
                // A body that is no JSON, such as an HTML error page, counts as unparsed.
                return null;
            }

            if (newRes == null)
            {
                return null;
            }

            // Session id and token are taken only from OK responses and only when non-empty, so a
            // response without them keeps the previous values.
            if(newRes.StatusCode == HTTPStatusCode.OK)
            {
                if (!string.IsNullOrEmpty(newRes.sid))
                {
                    SelvaLin.SetSession(newRes.sid);
                }

                if (!string.IsNullOrEmpty(newRes.token))
                {
                    SelvaLin.SetHsToken(newRes.token);
                }
            }

            return newRes;
        }
    }
}
