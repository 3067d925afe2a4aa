/*
 * At startup, filters the message-of-the-day entries in the startup response, keeps the first one
 * after sorting by priority and downloads its image through the loading screen. The dialog is
 * shown once that screen is gone. It then fills its text, button and image from the chosen
 * MOTDInfo, records an analytics event and marks the entry as shown. The downloaded texture and
 * the WWW are released when the dialog is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class MOTDDialog : Dialog
{
    public TextMeshProUGUI label;

    public TextMeshProUGUI buttonLabel;

    public GameObject button;

    public RawImage image;

    private Texture2D downloadedTexture;

    [NonSerialized]
    public MOTDInfo info;

    private static List<MOTDInfo> infos = new List<MOTDInfo>();

    private static string getBaseImageUrl()
    {
        return Url.getUrl("motd_image_base_url", string.Empty);
    }

    public static void showAtStartup(JSON response)
    {
        // Every exit path hides the loading screen, either directly or through showAfterLoading.
        if (Game.isCustomerService)
        {
            Game.instance.loading.hide();
            return;
        }
        MOTDDialog.infos.Clear();
        JSON[] motdEntries = null;
        string baseImageUrl = MOTDDialog.getBaseImageUrl();
        if (response != null)
        {
            motdEntries = response.getJsonArray("motd");
        }
        if (motdEntries == null || motdEntries.Length == 0 || baseImageUrl == string.Empty)
        {
            if (baseImageUrl == string.Empty)
            {
                Debug.LogWarning("Didn't find motd_image_base_url in urls in startup data.");
            }
            else
            {
                Debug.LogWarning("Didn't find motd data in startup data.");
            }
            Game.instance.loading.hide();
            return;
        }
        foreach (JSON json in motdEntries)
        {
            MOTDInfo motdinfo = new MOTDInfo(json);
            if (motdinfo.shouldShow)
            {
                MOTDDialog.infos.Add(motdinfo);
            }
        }
        // With no eligible entry, showAfterLoading gets null, which hides the loading screen and
        // shows no dialog.
        if (MOTDDialog.infos.Count == 0)
        {
            MOTDDialog.showAfterLoading(null);
        }
        else
        {
            MOTDDialog.infos.Sort(MOTDInfo.sortByPriority);
            // Only the first entry after sorting is kept, and only its image is downloaded.
            MOTDDialog.infos = new List<MOTDInfo> { MOTDDialog.infos[0] };
            Debug.LogFormat("image url: {0}", baseImageUrl + MOTDDialog.infos[0].imageUrl);
            Game.instance.loading.download(MOTDDialog.showAfterLoading, new string[]
            {
                baseImageUrl + MOTDDialog.infos[0].imageUrl
            });
        }
    }

    private static void showAfterLoading(Dictionary<string, WWW> wwwDict = null)
    {
        Game.instance.StartCoroutine(MOTDDialog.showAfterLoadingFinished(wwwDict));
    }

    private static IEnumerator showAfterLoadingFinished(Dictionary<string, WWW> wwwDict)
    {
        Game.instance.loading.hide();
        // Waits for the loading screen to finish hiding before the dialog opens.
        while (Game.instance.loading.isActive)
        {
            yield return null;
        }
        if (wwwDict != null)
        {
            string baseImageUrl = MOTDDialog.getBaseImageUrl();
            foreach (MOTDInfo info in MOTDDialog.infos)
            {
                // The key must match the requested URL exactly. A missing download leaves info.www
                // null, which init handles by hiding the image.
                wwwDict.TryGetValue(baseImageUrl + info.imageUrl, out info.www);
                MOTDDialog.showDialog(info);
            }
        }
        yield break;
    }

    private static void showDialog(MOTDInfo info)
    {
        Dictionary<string, object> args = new Dictionary<string, object>
        {
            {
                "info",
                info
            }
        };
        // Not stacked, so it waits in the queue if another dialog is already open.
        Dialogs.instance.show("MOTD", args, null, false);
    }

    public override void init()
    {
        this.info = (this.args["info"] as MOTDInfo);
        this.info.markAsShown();
        // Without an action, the analytics event carries null for action and parameter.
        string actionString = (this.info.action != null) ? this.info.action.actionString : null;
        string parameter = (this.info.action != null) ? this.info.action.parameter : null;
        Analytics.CustomEvent("motd", new Dictionary<string, object>
        {
            {
                "id",
                this.info.id
            },
            {
                "action",
                actionString
            },
            {
                "parameter",
                parameter
            }
        });
        string message = this.info.message;
        if (this.info.action != null)
        {
            // The "{actionText}" placeholder is filled only when there is an action; otherwise it
            // stays in the text.
            message = message.Replace("{actionText}", this.info.action.getActionText());
        }
        this.label.text = message;
        this.buttonLabel.text = Localize.text(this.info.buttonText);
        if (this.info.www == null)
        {
            Debug.LogWarningFormat("MOTDDialog: Didn't find a WWW object for imageUrl {0}", this.info.imageUrl);
            this.image.gameObject.SetActive(false);
        }
        else if (this.info.www.error == null && (this.downloadedTexture = this.info.www.textureNonReadable) != null)
        {
            // Reached only when the download has no error and yields a texture; the texture is
            // kept so OnDestroy can free it.
            this.image.texture = this.downloadedTexture;
        }
        else
        {
            this.image.gameObject.SetActive(false);
        }
    }

    private void close()
    {
        Sound.play("Button");
        Dialogs.instance.close();
    }

    /// <summary>
    /// Runs the action only; the dialog stays open until closeClicked.
    /// </summary>
    public void buttonClicked()
    {
        if (this.info.action != null)
        {
            this.info.action.execute();
        }
    }

    public void closeClicked()
    {
        this.close();
    }

    /// <summary>
    /// Destroys the texture made from the download and disposes the WWW request.
    /// </summary>
    private void OnDestroy()
    {
        if (this.downloadedTexture != null)
        {
            UnityEngine.Object.Destroy(this.downloadedTexture);
        }
        if (this.info != null && this.info.www != null)
        {
            this.info.www.Dispose();
        }
    }
}
