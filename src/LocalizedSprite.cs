/*
 * At start, asks Loc for the string with this id and loads the sprite of that name into the Image.
 */
using UnityEngine;
using SollaVik;
using UnityEngine.UI;
using Zalvivo.Managers;

[RequireComponent(typeof(Image))]
public class LocalizedSprite : MonoBehaviour
{
	public int id;
	
	Image img;

	void Start() 
	{
		img = gameObject.GetComponent<Image>();
		Loc.Get(id, UpdateLabel);
	}
	
	void UpdateLabel(string localized) {
		img.sprite = ResourceManager.LoadSprite(localized);
	}
}
