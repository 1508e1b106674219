using System;

namespace SelvaLin
{
    /// <summary>
    /// The backend's JSON reply (JsonUtility fields): status, message, session and token, the
    /// reply type (1 level, 2 level list) and key/value commands.
    /// </summary>
    [Serializable]
    public class BackendResponse
    {
        public int StatusCode;
        public string message;
        public string sid;
        public string token;
        public int type;
        public Command[] commands;

        [Serializable]
        public class Command
        {
            public string key;
            public string value;
        }

        /// <summary>
        /// The value of the first command with the key, or null.
        /// </summary>
        public string GetCommand(string key)
        {
            if (commands == null) return null;

            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i].key == key) return commands[i].value;
            }
            return null;
        }
    }
}
