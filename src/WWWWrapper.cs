/*
 * Starts a WWW request when constructed, a GET without a form and a POST with one, and offers a
 * coroutine that waits for it to finish.
 */
using UnityEngine;
using System.Collections;

public class WWWWrapper
{
	public const int TIMEOUT_SECONDS = 10;
	private string url;

	public WWWWrapper(string url, WWWForm form=null)
	{
		this.url = url;
		if (form == null) {
			www = new WWW (url);
		}
		else {
			www = new WWW (url, form);
		}
	}

	public  WWW www { get; private set; }

	public IEnumerator waitToFinish() {
		float startTime = Time.realtimeSinceStartup;
		while (!www.isDone) {
			// After 10 real-time seconds the request is disposed and www is set to null, so
			// callers must check www for null once the wait ends.
			if (Time.realtimeSinceStartup - startTime >= TIMEOUT_SECONDS) {
				Debug.LogWarningFormat("WWW request timed out after {0} seconds: {1}", TIMEOUT_SECONDS, url);
				www.Dispose();
				www = null;
				yield break;
			}
			yield return null;
		}
	}
}
