/*
 * Serializable colors for map nodes and labels in active, deactive and unplayed states; gates use
 * the two node colors.
 */
using UnityEngine;

namespace Zalvivo.NodeMenu {
    [System.Serializable]
    public class NodeMapColors {
        public Color32 nodeActive;
        public Color32 nodeDeactive;
        public Color32 nodeUnplayed;
        public Color32 labelActive;
        public Color32 labelDeactive;
        public Color32 labelUnplayed;
    }
}
