/*
 * Sets the text of the UI Text component on this same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.SharingSystem
{
	public class TextToDisplayOnTheScreenshot : MonoBehaviour
	{
		public void SetTextToDisplayOnTheScreenshot(string text)
		{
			this.GetComponent<Text>().text = text;
		}
	}
}
