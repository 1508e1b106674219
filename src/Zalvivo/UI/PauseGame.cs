/*
 * On click, pauses HyperTime when pause is true and starts it otherwise, so this one component
 * serves both pause and resume buttons.
 */
using UnityEngine;
using SollaVik;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Zalvivo.UI
{
    [AddComponentMenu("Zalvivo/UI/Pause game")]
    public class PauseGame : MonoBehaviour, IPointerClickHandler
    {
        public bool pause = true;

        public void OnPointerClick(PointerEventData pointerData)
        {
            if (pause)
                HyperTime.Pause();
            else
                HyperTime.Start();
        }
    }
}
