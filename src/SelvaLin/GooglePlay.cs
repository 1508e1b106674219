/*
 * Signs in through Google Play Games and turns its id token into the gp credential for the
 * backend. GetGooglePlayAuth only configures and activates the Play Games platform, with its debug
 * logging on. WaitForToken polls the local user until an id token exists, stores it in
 * SelvaLin.googlePlay as a successful object and then starts backend authentication.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;

namespace SelvaLin
{
    public static class GooglePlay
    {
        [Serializable]
        public class GooglePlayAuth : AuthObject
        {
            public string token;

            public GooglePlayAuth()
            {
                
            }

            /// <summary>
            /// Hides AuthObject.Base64 instead of overriding it, and the token field above hides
            /// AuthObject.token: through a GooglePlayAuth reference, as in SelvaLinCall, the raw
            /// token is sent rather than base64 JSON.
            /// </summary>
            public virtual string Base64
            {
                get
                {
                    return token;
                }
            }
        }

        public static event Action<GooglePlayAuth> OnResult = delegate { };

        public static void GetGooglePlayAuth()
        {
            GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            GooglePlayGames.PlayGamesPlatform.Activate();
        }

        private static IEnumerator WaitForToken()
        {
            Debug.Log("Will get auth token");
            // Polls once per frame with no time limit.
            while(string.IsNullOrEmpty((Social.localUser as PlayGamesLocalUser).GetIdToken()))
            {
                yield return null;
            }

            D.Log("Got Google ID token");
            SelvaLin.googlePlay = new GooglePlay.GooglePlayAuth();
            SelvaLin.googlePlay.token = (Social.localUser as PlayGamesLocalUser).GetIdToken();
            SelvaLin.googlePlay.wasSuccessful = true;

            SelvaLinCall.Authenticate();
        }
    }
}
