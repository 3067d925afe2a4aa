/*
 * Maps fixed key names to addresses read from the startup JSON at system.urls, and opens them with
 * the platform's URL handler.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Url
{
    public const string APPLE_STORE = "apple_store";
    public const string APPLE_RATING = "apple_rating";
    public const string GOOGLE_STORE = "google_store";
    public const string GOOGLE_RATING = "google_rating";
    public const string WEB_SITE = "web_site";
    public const string FACEBOOK = "facebook";

    static Dictionary<string, string> urls = null;

    public static void init(JSON startupJson)
    {
        urls = startupJson.getStringStringDict("system.urls");
    }

    public static void open(string key)
    {
        string url = getUrl(key);

        // An unknown key or an uninitialised table yields the empty default, so nothing is opened.
        if(url != string.Empty)
        {
            Debug.LogFormat("Opening url {0}", url);
            Application.OpenURL(url);
        }
    }

    public static string getUrl(string key, string defaultValue = "")
    {
        if (urls == null)
        {
            return defaultValue;
        }

        string url = defaultValue;

        if (!urls.TryGetValue(key, out url))
        {
            // TryGetValue sets url to null on a miss, so the default has to be restored here.
            url = defaultValue;
        }

        return url;
    }
}
