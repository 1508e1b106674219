using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the sprite of a sibling Image on Start on Android; nothing happens on other platforms or
/// without an Image.
/// </summary>
public class ChangeSpriteIfAndroid : MonoBehaviour
{
    public Sprite replacementSprite;

    // Use this for initialization
    void Start()
    {
#if UNITY_ANDROID
        Image myImage = GetComponent<Image>();
        if (myImage != null)
            myImage.sprite = replacementSprite;
#endif
    }
}
