/*
 * Fills a preview card for one community level and fades it in or out. SetData sets the card
 * width, the author and rating texts, and the play, copy-link and share buttons. It then starts
 * the LoadImage coroutine to download the preview picture. The downloaded texture is kept in
 * preview, and the share button passes that field when clicked, so sharing before the download
 * finishes passes whatever preview holds at that moment. Show and Hide change only the CanvasGroup
 * alpha.
 */
using System.Collections;
using System.Collections.Generic;
using ZendaTra;
using SelvaLin;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class LevelPreviewBox : MonoBehaviour
{
    public Button playButton;
    public Button shareButton;

    public Button linkButton;

    public Text byLine;
    public Text rating;
    public RawImage rawImage;
    public Texture2D preview;
    public float width = 350;

    LayoutElement loe;
    CanvasGroup cvg;

    /// <summary>
    /// The CanvasGroup is fetched lazily, so this works even before SetData has run; with animate
    /// it fades over half a second through DOTween, otherwise it jumps straight to 0.
    /// </summary>
    public void Hide(bool animate = true)
    {
        if (cvg == null)
        {
            cvg = GetComponent<CanvasGroup>();
        }
        if (!animate)
        {
            cvg.alpha = 0;
        } else
        {
            cvg.DOFade(0, 0.5f);
        }
    }

    public void Show(bool animate = true)
    {
        if (cvg == null)
        {
            cvg = GetComponent<CanvasGroup>();
        }
        if (!animate)
        {
            cvg.alpha = 1;
        }
        else
        {
            cvg.DOFade(1, 0.5f);
        }
    }

    /// <summary>
    /// The card can be filled again for reuse; each RemoveAllListeners stops handlers from an
    /// earlier call from stacking up and acting on an older level. The callback runs once, right
    /// away when there is no image URL, otherwise after the download ends, whether it succeeded or
    /// failed.
    /// </summary>
    public void SetData(LevelListData.Level level, Action callback = null)
    {
        cvg = GetComponent<CanvasGroup>();

        loe = GetComponent<LayoutElement>();
        loe.minWidth = width;
        loe.preferredWidth = width;

        // An empty or null name leaves the line blank rather than showing the prefix alone.
        byLine.text = !string.IsNullOrEmpty(level.name) ? "Av: " + level.name : string.Empty;

        rating.text = level.rating + "%";

        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() =>
        {
            LevelServer.StartLevelFromHash(level.hash, false);
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Community")
                .SetEventAction("Play")
                .SetEventLabel("From list"));
        });

        linkButton.onClick.RemoveAllListeners();
        linkButton.onClick.AddListener(() =>
        {
            new Alert("Copied to clipboard", "The URL is now copied to your clipboard").SetPositiveButton("OK", () =>
            {
                // The link is copied only when OK is pressed, and the hash is appended directly to
                // the server setting with no separator added.
                UniPasteBoard.SetClipBoardString(SelvaLinSettings.instance.Server + level.hash);
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("Community")
                    .SetEventAction("Share")
                    .SetEventLabel("Copy link"));
            }).Show();
        });

        shareButton.onClick.RemoveAllListeners();
        shareButton.onClick.AddListener(() =>
        {
            // preview is null here if the image has not loaded yet or its download failed.
            BalanseNativeShare.OpenShareImageMobileNativeDialog("I made this level for Balance - The future is electric: " + SelvaLinSettings.instance.Server + level.hash, Application.persistentDataPath + "/share.png", preview);

            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Community")
                .SetEventAction("Share")
                .SetEventLabel("ShareSheet"));
        });

        if (string.IsNullOrEmpty(level.image))
        {
            Debug.LogError("No image preview for level");
            if (callback != null)
            {
                callback();
            }

        } else
        {
            StartCoroutine(LoadImage(level.image, callback));
        }
    }

    /// <summary>
    /// Waits for the request to finish. On success the texture replaces preview and is shown; on
    /// error it is logged and the previous texture stays.
    /// </summary>
    public IEnumerator LoadImage(string url, Action callback = null)
    {
        WWW www = new WWW(url);

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            preview = www.texture;
            rawImage.texture = preview;
        }
        else
        {
            Debug.LogError("Error downloading level preview from " + url + ": " + www.error);
        }

        if (callback != null)
        {
            callback();
        }
    }
}
