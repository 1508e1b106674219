/*
 * At start, asks Loc for the string with this id and writes the result into the Text through a
 * callback.
 */
using UnityEngine;
using SollaVik;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
	public int id;
	
	Text label;

	void Start() 
	{
		label = gameObject.GetComponent<Text>();
		Loc.Get(id, UpdateLabel);
	}
	
	void UpdateLabel(string localized) {
		label.text = localized;
	}
}
