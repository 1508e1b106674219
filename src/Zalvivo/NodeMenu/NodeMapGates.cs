/*
 * Hands saved stars to the gates in array order once setup completes, filling each gate up to its
 * requirement before the next gets any. It also keeps a current gate index that UpdateCurGate
 * advances and GetNextGate reads.
 */
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Helpers;
using Zalvivo.Managers;
using UnityEngine;

namespace Zalvivo.NodeMenu {
    public class NodeMapGates : MonoBehaviour {
        [SerializeField] private NodeGateBehaviour[] gates;

        private int curGate;

        private SaveDataManager saveData;

        private void Awake()
        {
            curGate = 0;
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnSetupComplete(NSetupComplete setup)
        {
            saveData = setup.modules.saveData;
            var totalStars = saveData.GetTotalStars();
            int curStars = 0;
            for (int i = 0; i < gates.Length; i++)
            {
                if (totalStars > curStars)
                {
                    var gate = gates[i];
                    // With 25 saved stars and three gates needing 10 each, the gates get 10, 10
                    // and 5, and nothing further is handed out.
                    var add = Mathf.Clamp(totalStars - curStars, 0, gate.GetRequiredStars());
                    gate.AddStars(add);
                    curStars += add;
                }
            }
        }

        public void UpdateCurGate()
        {
            curGate++;
            if (curGate >= gates.Length)
            {
                // Minus one marks that no gates remain; GetNextGate then gives null and returns
                // false.
                curGate = -1;
            }
        }

        public bool GetNextGate(out NodeGateBehaviour gate)
        {
            if (curGate < 0)
            {
                gate = null;
                return false;
            }

            gate = gates[curGate];
            return true;
        }
    }
}
