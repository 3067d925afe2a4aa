/*
 * Sets the TextMeshProUGUI text once in Awake from the localized string for localizationKey, and
 * does nothing when there is no such component.
 */
using UnityEngine;
using TMPro;

public class StaticText : MonoBehaviour
{
	public string localizationKey;
	
	private void Awake ()
	{
		var textMesh = GetComponent<TextMeshProUGUI>();
		if (textMesh == null) {
			return;
		}
		
		textMesh.text = Localize.text(localizationKey);
	}
}
