/*
 * Fades a label, canvas group and image together by running an iTween value tween whose updates
 * call setAlpha. setAlpha applies the same alpha to every assigned target. It deactivates targets
 * whose alpha is roughly zero. It lets them catch raycasts only above 0.5. fadeCalls counts fades
 * still waiting out their duration, so callers can yield on waitForFade until all of them finish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AlphaFader : MonoBehaviour
{
    public TextMeshProUGUI label;
    public CanvasGroup canvasGroup;
    public Image image;
    public float minAlpha;
    public float maxAlpha = 1;
    public float defaultAlpha;
    public float fadeUpTime = 1;
    public float fadeDownTime = 1;
    private float alpha;
    /// <summary>
    /// Raised at the start and lowered at the end of each startFade. A fade cut short by a newer
    /// one still counts until its own wait ends.
    /// </summary>
    private int fadeCalls;

    public bool isActive { get { return !Mathf.Approximately(alpha, 0); } }
    public bool isInteractive { get { return alpha > 0.5f; } }

    void Awake()
    {
        // Applying defaultAlpha here puts the targets in the matching active and raycast state
        // before any fade runs.
        setAlpha(defaultAlpha);
    }

    public void fadeUp()
    {
        StartCoroutine(startFade(maxAlpha, fadeUpTime));
    }

    public void fadeDown()
    {
        StartCoroutine(startFade(minAlpha, fadeDownTime));
    }

    public IEnumerator waitForFade()
    {
        while(fadeCalls > 0)
            yield return null;
    }

    IEnumerator startFade(float newAlpha, float time)
    {
        fadeCalls++;
        // Stopping the running tween first keeps two tweens from both driving setAlpha. The new
        // tween starts from whatever alpha the old one had reached.
        iTween.Stop(gameObject, "ValueTo");
        iTween.ValueTo(gameObject, iTween.Hash("from", alpha, "to", newAlpha, "time", time, "onupdate", "setAlpha"));
        yield return new WaitForSeconds(time);
        fadeCalls--;
    }

    public void setAlpha(float newAlpha)
    {
        alpha = newAlpha;
        if (label != null)
        {
            label.gameObject.SetActive(isActive);
            label.alpha = alpha;
            label.raycastTarget = isInteractive;    
        }
        
        if (canvasGroup != null)
        {        
            canvasGroup.gameObject.SetActive(isActive);
            canvasGroup.alpha = alpha;
            canvasGroup.blocksRaycasts = isInteractive;
        }

        if (image != null)
        {
            image.gameObject.SetActive(isActive);
            Common.setAlpha(image, alpha);
            image.raycastTarget = isInteractive;
        }
    }
}
