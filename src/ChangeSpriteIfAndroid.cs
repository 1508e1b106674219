using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the sprite of a sibling Image on Start; nothing happens without an Image.
/// </summary>
public class ChangeSpriteIfAndroid : MonoBehaviour
{
    public Sprite replacementSprite;

    // Use this for initialization
    void Start()
    {
        Image myImage = GetComponent<Image>();
        if (myImage != null)
            myImage.sprite = replacementSprite;
    }
}
