/*
 * Shows a loading overlay that is reference-counted over show and hide calls, and downloads URLs
 * one after another, passing all results to a single callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Loading : MonoBehaviour
{
	public AlphaFader fader;
	const int TIMEOUT_SECONDS = 10;

    /// <summary>
    /// Nesting count of show calls. The fader changes only when the count moves between 0 and 1, so
    /// show, show, hide still leaves the overlay up.
    /// </summary>
    private int showCalls;

    public bool isActive
	{
        get { return showCalls > 0; }
	}

	public void show()
	{
        if (showCalls == 0)
        {
            fader.fadeUp();
        }

        showCalls++;
	}

	public void hide()
	{
        showCalls--;

		if (showCalls == 0)
		{
            fader.fadeDown();
		}
	}

	public void download(Action<Dictionary<string, WWW>> callback, string url)
	{
        download(callback, new string[] { url });
	}

    public void download(Action<Dictionary<string, WWW>> callback, string[] urls)
    {
        // An empty array invokes the callback at once, without starting a coroutine.
        if (urls.Length == 0)
        {
            callback(new Dictionary<string, WWW>());
            return;
        }

        StartCoroutine(startDownloads(callback, urls));
    }

    private IEnumerator startDownloads(Action<Dictionary<string, WWW>> callback, string[] urls)
    {
        Dictionary<string, WWW> wwwDict = new Dictionary<string, WWW>();
        foreach (string url in urls)
        {
            if (url == string.Empty)
            {
                Debug.LogError("Loading: Empty url provided.");
                continue;
            }

            if (wwwDict.ContainsKey(url))
            {
                continue;         
            }

            WWWWrapper wrapper = new WWWWrapper(url, null);
            yield return StartCoroutine(wrapper.waitToFinish());
            WWW www = wrapper.www;            
            if (www != null)
            {
                if (www.error != null)
                {
                    Debug.LogErrorFormat("Loading: Download error: {0}\nUrl: {1}", www.error, url);
                }

                wwwDict.Add(url, www);
            }
        }

        callback(wwwDict);
    }
}
