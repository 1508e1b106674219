/*
 * Talks to the level backend: it uploads the local draft level (preview image plus JSON data),
 * sends votes, fetches a random level and loads a level by its hash. UploadLevel runs its
 * coroutine on the Instance set in Awake, so a LevelServer must have awoken before it is called. A
 * loaded level is dispatched as a CLoadCommunityLevel message, but only once the node map menu
 * reports it has loaded. Upload failures end in an alert that lets the user retry, while
 * StartLevelFromHash retries once on its own.
 */
using UnityEngine;
using SelvaLin;
using System.Collections;
using System;
using System.IO;
using System.Linq;
using SollaVik;
using Zalvivo;

using System.Security.Cryptography;
using Hyper.ABTest;
using Hyper;
using ZendaTra;
using Zalvivo.UI;

/// <summary>
/// Backend reply for a single level; StartLevelFromHash counts a response of this type as success
/// and forwards it whole.
/// </summary>
[System.Serializable]
public class LevelResponseData : BackendResponse {
    public string hash;
    public string data;
    public string image;
    public float rating;
    public string name;
    public string created;
}

[System.Serializable]
public class LevelListData : BackendResponse {
    public Level[] top;
    public Level[] news;
    public Level[] user;

    [System.Serializable]
    public class Level {
        public string hash;
        public string name;
        public string image;
        public int rating;
        public int votes;
    }
}

public class LevelServer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last LevelServer to wake wins; it is null until then, and UploadLevel
    /// dereferences it.
    /// </summary>
    public static LevelServer Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Each retry from an alert calls UploadLevel again with the same callback, so a chain of
    /// retries ends in one callback result: true with the share path, or false with an empty string
    /// when the user declines. The callback may be null.
    /// </summary>
    public static void UploadLevel(Action<bool, string> callback = null) {
        SelvaLin.SelvaLin.WaitForInternet(hasInternet => {
            if (hasInternet) {
                Instance.StartCoroutine(Instance.UploadLevelRoutine((success, path) => {
                    if (success)
                    {
                        if (callback != null)
                            callback(true, path);
                    }
                    else
                    {
                        // Reached on any routine failure, including a failed authentication or a
                        // missing share link.
                        new Alert("Failed to upload", "Uploading the level failed, do you want to try again?")
                        .SetPositiveButton("Yes", () =>
                        {
                            UploadLevel(callback);
                        })
                        .SetNegativeButton("No", () =>
                        {
                            if (callback != null)
                                callback(false, string.Empty);
                        })
                        .Show();
                    }
                }));

            } else {
                new Alert ("No internet", "Could not connect to the internet")
                    .SetNegativeButton ("OK", () => {
                        if (callback != null) {
                            callback (false, string.Empty);
                        }
                    })
                    .SetPositiveButton ("Retry", () => {
                        UploadLevel (callback);
                    })
                    .Show ();
            }
        }, false);
    }

    /// <summary>
    /// The vote is sent without a callback, so the caller never learns whether it was recorded.
    /// </summary>
    public static void SendVote(string levelID, string vote) {
        var form = new WWWForm();
        form.AddField("levelID", levelID);
        form.AddField("vote", vote);

        SelvaLinCall.Call("vote", null, form, false, false);
    }

    /// <summary>
    /// A null response is dropped silently; otherwise the "level" command of the reply is used as
    /// the hash to load.
    /// </summary>
    public static void RandomLevel() {
        SelvaLinCall.Call("random", (BackendResponse response) => {
            if (response == null) return;
            var hash = response.GetCommand("level");
            StartLevelFromHash(hash);
        }, null, retryOnInternet: true);
    }

    /// <summary>
    /// The isRetry flag is passed to the backend call as well. A reply that is not
    /// LevelResponseData triggers exactly one repeat with isRetry true, and a second failure stops
    /// without further feedback.
    /// </summary>
    public static void StartLevelFromHash(string hash, bool isRetry = false) {
        Debug.Log("Trying to start level from hash: " + hash);

        var form = new WWWForm();
        form.AddField("level", hash);

        Handheld.StartActivityIndicator();
        SelvaLinCall.Call(string.Empty, (BackendResponse response) =>
        {
            if (response is LevelResponseData)
            {
                var levelResponse = (LevelResponseData)response;   
                
                WaitForMenuLoaded(() =>
                {
                    Handheld.StopActivityIndicator();

                    var msg = new CLoadCommunityLevel();        
                    msg.responseData = levelResponse;
                    Messenger.Dispatch(msg);
                });
            }
            else
            {
                // The indicator is stopped here as well, before the retry starts it again, since
                // the success path stops it only after the menu loads.
                Handheld.StopActivityIndicator();
                if(!isRetry) 
                    StartLevelFromHash(hash, isRetry: true);
            }

        }, form, isRetry, retryOnInternet: true);

       
    }

    /// <summary>
    /// Runs the callback at once when the menu is already loaded; otherwise it polls on the
    /// CoroutineHelper singleton, so it does not depend on Instance.
    /// </summary>
    public static void WaitForMenuLoaded(Action callback) {
        if(NodeMapPanel.DidLoadMenu) {
            callback();
        } else {
            MonoSingleton<CoroutineHelper>.instance.StartCoroutine(WaitForMenuRoutine(callback));  
        }     
    }

    /// <summary>
    /// Checks once per frame with no timeout, so the callback waits as long as the menu stays
    /// unloaded.
    /// </summary>
    static IEnumerator WaitForMenuRoutine(Action callback) {
        while(NodeMapPanel.DidLoadMenu == false) {
            yield return null;
        }

        callback();
    }

    /// <summary>
    /// Authenticates first if there is no session. It then posts the draft as a form and reports
    /// back through the callback with a success flag and the share path.
    /// </summary>
    IEnumerator UploadLevelRoutine(Action<bool, string> callback = null)
    {           
        float startTime = Time.time;        

        if (string.IsNullOrEmpty(SelvaLin.SelvaLin.sessionID))
        {
            bool isAuth = false;
            bool failed = false;
            SelvaLinCall.WaitForAuth((bool success) =>
            {
                if (!success)
                    failed = true;
                isAuth = success;
            });

            // Exits on success, on reported failure or after 10 seconds of Time.time. A timeout
            // leaves failed false, so the session check below handles it.
            while (!isAuth && (Time.time - startTime < 10f && !failed))
            {
                yield return null;
            }

            if (failed)
            {
                if (callback != null)
                    callback(false, string.Empty);
                
                yield break;
            }
           
        }

        // Catches both the timeout case and an auth callback that reported success but left no
        // session ID.
        if (string.IsNullOrEmpty(SelvaLin.SelvaLin.sessionID))
        {
            Debug.LogError("Failed to authenticate user");
            if (callback != null)
            {
                callback(false, string.Empty);                
            }
            yield break;
        }

        string displayName = string.Empty;
        if(Social.localUser != null) {
            displayName = Social.localUser.userName;
        }

        Debug.Log("USERNAME: " + displayName);

        // Both draft files must exist under persistentDataPath/Draft, since the File read methods
        // throw when a file is missing.
        var bytes = File.ReadAllBytes(Application.persistentDataPath + "/Draft/preview.jpg");

        WWWForm form = new WWWForm();
        
        form.AddBinaryData("preview", bytes);
        form.AddField("data", File.ReadAllText(Application.persistentDataPath + "/Draft/data.json"));

        // The name field is sent only when the platform user has a non-empty user name.
        if (!string.IsNullOrEmpty(displayName))
        {
            form.AddField("name", displayName);
        }

        SelvaLinCall.Call("AddLevelData", (BackendResponse response) =>
        {
            // Success needs both an OK status and a non-empty levelLink command; either failure
            // reports false with an empty path.
            if (response.StatusCode == HTTPStatusCode.OK)
            {
                var path = response.GetCommand("levelLink");

                if (string.IsNullOrEmpty(path))
                {
                    Debug.LogError("Did not get share link from server");
                    if (callback != null)
                        callback(false, string.Empty);

                }
                else
                {
                    Debug.Log("Finished uploading level: " + path);
                    if (callback != null)
                        callback(true, path);
                }
            }
            else
            {
                Debug.LogError("Failed uploading level!");
                if (callback != null)
                    callback(false, string.Empty);
            }

        }, form, retryOnInternet: true);
    }
}
