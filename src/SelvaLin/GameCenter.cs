/*
 * Declares the Game Center auth payload, its key, signature, salt, timestamp and player id as
 * strings serialized with the AuthObject fields by JsonUtility, and a native entry point imported
 * from the app binary itself through __Internal.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SelvaLin
{
    public static class GameCenter
    {
        [Serializable]
        public class GameCenterAuth : AuthObject
        {
            public string gameCenterKey;
            public string gameCenterSignature;
            public string gameCenterSalt;
            public string gameCenterTimestamp;
            public string gameCenterID;
        }

        [DllImport("__Internal")]
        private static extern void GetGameCenterSignature();
    }
}
