using UnityEngine;

namespace Zalvivo.Helpers {
    public static class GUIHelper {
        static int m_WinIDCounter = 2000;

        /// <summary>
        /// Gets a unique ID for using unity window calls as every window needs a unique ID. 
        /// GUI.Window() needs this.
        /// </summary>
        /// <returns>Unique id for windows</returns>
        public static int GetFreeWindowID() {
            // The first ID is 2000, and IDs are never handed out twice while the counter lives.
            return m_WinIDCounter++;
        }
    }
}
