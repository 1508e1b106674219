/*
 * Wraps the Facebook SDK. Constructing an instance initializes the SDK, or only activates the app
 * if it is already initialized. ShareGame posts a fixed link, with a callback that logs the
 * outcome and records an analytics event on success.
 */
using Facebook.Unity;
using System;

public class FacebookBalanse
{
    public FacebookBalanse()
    {
        if (!FB.IsInitialized)
            FB.Init(this.InitCallback, this.OnHideUnity);
        else
            FB.ActivateApp();
    }

    private void InitCallback()
    {
        // Init can complete without success, so the state is checked again before activating.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            D.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {

    }

    const string linkAdr = "https://game-link.example/share";

    public static void ShareGame()
    {
        Uri uri = new System.Uri(linkAdr);
        string text = String.Empty;
        string link = String.Empty;
        Uri image = null;

		// The delegate is created once and kept in a static field, so repeated shares reuse it.
		if(shareCallback == null)
		{
        	shareCallback = new FacebookDelegate<IShareResult>(ShareCallback);
		}

        FB.ShareLink(uri, text, link, image, shareCallback);
    }

	static FacebookDelegate<IShareResult> shareCallback;

	static void ShareCallback(IShareResult result) 
	{
            // A cancelled share is logged through this error branch even when Error is empty; only
            // the two success branches send the analytics event.
            if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
            {
                D.Log("ShareLink Error: " + result.Error);
            }
            else if (!String.IsNullOrEmpty(result.PostId))
            {
                D.Log(result.PostId);
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Facebook").SetEventLabel("Game link"));
            }
            else
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Facebook").SetEventLabel("Game link"));

                D.Log("ShareLink success!");
            }
        }
}
