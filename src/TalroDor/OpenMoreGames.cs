/*
 * Opens a fixed web page whenever OnClicked is invoked.
 */
using UnityEngine;

namespace TalroDor
{
	public class OpenMoreGames : MonoBehaviour {
		public void OnClicked()
		{		
			Application.OpenURL ("http://moregames.example/");
		}
	}
}
