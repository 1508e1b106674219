/*
 * Component holding one public texture reference for other code to read.
 */
using UnityEngine;

public class TextureContainer : MonoBehaviour {

	public Texture2D texture;
}
