/*
 * Shows an entity thumbnail and title; Show and Hide calls are counted, so the object stays active
 * until each Show has a matching Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalvivo.UI;
using Zalvivo.Data;

public class EntityPreview : MonoBehaviour
{
	public Image thumb;
	public Sprite defaultSprite;
	public Text entityTitle;

	int showCounter;

	public void SetSprite (Sprite sprite) 
    {
		thumb.sprite = sprite;
	}

    public void SetSprite(string spriteName)
    {
        SpriteCacher.Get(spriteName, SetSprite);
    }

	public void Show ()
	{
		showCounter++;
		gameObject.SetActive (true);
	}

	public void Hide ()
	{
		showCounter--;
		if (showCounter <= 0)
		{
			// Extra Hide calls reset the count to zero instead of leaving it negative.
			showCounter = 0;
			gameObject.SetActive (false);
		}
	}
}
