/*
 * At start, asks Loc for the string with this id and writes the result into the TextMeshPro text
 * through a callback.
 */
using UnityEngine;
using SollaVik;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class LocalizedTextMeshPro : MonoBehaviour
{
	public int id;
	
	TextMeshPro label;

	void Start() 
	{
		label = gameObject.GetComponent<TextMeshPro>();
		Loc.Get(id, UpdateLabel);
	}
	
	void UpdateLabel(string localized) {
		label.text = localized;
	}
}
