/*
 * Only holds references for a level button: number label, paired active and inactive star images,
 * level name, and active and locked objects.
 */
using SollaVik;
using UnityEngine;
using UnityEngine.UI;

public class LoadLevelButton : MonoBehaviour
{
	public Button button;
	public Text levelNumber;
	public StarImage[] scoreImages;
    public string levelName;
    public GameObject activeButton;
    public GameObject lockedButton;

    [System.Serializable]
	public struct StarImage
	{
		public Image active;
		public Image inactive;
	}
}
