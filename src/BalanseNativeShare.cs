/*
 * Opens the Android share chooser for a PNG image with optional text, through Unity's Java bridge.
 * The image-only entry forwards to the full method with an empty message. The full method can
 * first save a texture to the given path, then builds a send intent that points at that file and
 * starts it from Unity's current activity.
 */
using UnityEngine;
using System.IO;

public class BalanseNativeShare
{
//	open share screen in native way on mobile platform
	public static void OpenShareImageOnlyMobileNativeDialog(string imgPath)
	{
		OpenShareImageMobileNativeDialog (string.Empty, imgPath);
	}

//	open share screen in native way on mobile platform with message text
	public static void OpenShareImageMobileNativeDialog(string shareText, string imgPath, Texture2D tex = null)
	{	
		if(Application.isEditor)
		{
			Debug.LogWarning("********** Very Simple Share doesn't work in the editor. **********" );
			// In the editor it returns before writing any file or touching any Java class.
			return;
		}
			
		if(tex != null)
		{
			// The file is written before the intent is built, so it exists when the receiving app
			// opens it. With tex null, imgPath must already hold an image.
			File.WriteAllBytes(imgPath, tex.EncodeToPNG() );
		}


		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

		AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
		// The URI is the file scheme plus imgPath as given, so imgPath needs to be an absolute
		// path.
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imgPath);

		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
		intentObject.Call<AndroidJavaObject>("setType", "image/png");

		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "Share");
		currentActivity.Call ("startActivity", jChooser); 		
	}

}
