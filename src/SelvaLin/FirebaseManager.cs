/*
 * Holds the Firebase token wrapper that SelvaLin.firebaseAuth refers to; constructing one with a
 * token marks it successful and, in verbose mode, logs the token.
 */
using SelvaLin;
using UnityEngine;

namespace SelvaLin
{
    public static class FirebaseManager
    {
        public class FirebaseAuthObj : AuthObject
        {
            public string token;

            public FirebaseAuthObj(string newToken)
            {
                if (SelvaLinSettings.instance.IsVerbose)
                {
                    D.Log("Will auth with token " + newToken);
                }
                token = newToken;
                wasSuccessful = true;
            }
        }
    }
}
