/*
 * A star gate that needs requiredStars stars, with its label showing how many are still missing.
 * It counts as open only once OpenNode has been called and the count equals the requirement. At
 * that point the power lines and diamond take the active color, onOpenGate fires, and the lines
 * scroll every frame. Stars come either in bulk from saved data through AddStars or one at a time
 * from flying star animations through AddStar. GetColor exposes the current color to the path
 * meshes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zalvivo.NodeMenu {
    public class NodeGateBehaviour : MonoBehaviour {
        [SerializeField] private int requiredStars;

        [SerializeField] private Animator animator;
        [SerializeField] private TMPro.TextMeshPro label;
        [SerializeField] private SpriteRenderer diamond;
        [SerializeField] private NodeMapColors colors;
        [SerializeField] private NodePaths powerLines;

        [SerializeField] private NodeButtonBehaviour[] gatedNodes;
        [SerializeField] private UnityEvent onOpenGate;

        private int numStars;
        private bool opened;
        private Color32 curColor;

        private void Awake()
        {
            opened = false;
            label.text = requiredStars.ToString();

            powerLines.Init();
            // Starts in the deactive color so nothing looks open before the stars are counted.
            CloseGate();

            // skip animation if unlocked
            if (IsComplete())
            {
                Unlock(false);
            }
        }

        private void Update()
        {
            // Lines scroll only while the gate is both opened and complete.
            if (!opened || !IsComplete()) return;
            powerLines.Animate();
        }

        public void OpenNode()
        {
            opened = true;
            if (IsComplete()) OpenGate();
        }
        
        public int GetNumStars() { return numStars; }
        
        public int GetRequiredStars() { return requiredStars; }

        public bool CanAddStars(int num)
        {
            // With requiredStars 10 and numStars 7, adding 3 is allowed and adding 4 is not.
            return numStars + num <= requiredStars;
        }

        public void AddStars(int num)
        {
            // Sets the count to num instead of adding it; NodeMapGates calls this once per gate at
            // setup.
            numStars = num;
            UpdateLabel();

            if (IsComplete()) // skip animation if we start from a completed position
            {
                Unlock(false);
            }

            if (opened && IsComplete()) OpenGate();
        }

        public void AddStar(bool animate = true)
        {
            numStars++;
            UpdateLabel();

            if (IsComplete())
            {
                Unlock(animate);
                if (opened) OpenGate();
            }
            else
            {
                // A star that does not complete the gate only plays the Impact trigger.
                animator.SetTrigger("Impact");
            }
        }

        private void UpdateLabel()
        {
            // With 10 required and 7 collected, the label shows 3.
            label.text = (requiredStars - numStars).ToString();
        }

        private bool IsComplete()
        {
            return numStars == requiredStars;
        }

        private void Unlock(bool animate = true)
        {
            if (animate)
            {
                animator.SetTrigger("Unlock");
                // Only an animated unlock dispatches NUnlockLevelButton, with sequence 1.
                SollaVik.Messenger.Dispatch(new NUnlockLevelButton
                {
                    sequence = 1
                });
            }
            else
            {
                // Without animation the animator's object is hidden at once.
                animator.gameObject.SetActive(false);
            }
        }

        private void OpenGate()
        {
            curColor = colors.nodeActive;
            powerLines.Enable(colors.nodeActive);
            diamond.color = colors.nodeActive;
            onOpenGate.Invoke();
        }

        private void CloseGate()
        {
            curColor = colors.nodeDeactive;
            powerLines.Disable(colors.nodeDeactive);
            diamond.color = colors.nodeDeactive;
        }

        public Color32 GetColor()
        {
            return curColor;
        }
    }
}
