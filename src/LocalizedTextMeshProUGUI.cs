/*
 * At start, asks Loc for the string with this id and writes the result into the TextMeshProUGUI
 * text through a callback.
 */
using UnityEngine;
using SollaVik;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedTextMeshProUGUI : MonoBehaviour
{
	public int id;
	
	TextMeshProUGUI label;

	void Start() 
	{
		label = GetComponent<TextMeshProUGUI>();
		Loc.Get(id, UpdateLabel);
	}
	
	void UpdateLabel(string localized) {
		label.text = localized;
	}
}
