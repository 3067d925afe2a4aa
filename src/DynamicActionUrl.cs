/*
 * Opens a web page whose address is looked up from the action parameter.
 */
using UnityEngine;

public class DynamicActionUrl : DynamicAction
{
	string url = string.Empty;
	
	protected override void init(string actionString, string parameter)
	{
		base.init(actionString, parameter);
		// The address is resolved once at init; an empty result makes the action invalid and
		// execute do nothing.
		url = Url.getUrl(this.parameter);
	}
	
	public override void execute()
	{
  		if (url != string.Empty)
			{
				Application.OpenURL(url);
			}
	}
	
	public override bool isValid
	{
		get
		{
			return url != string.Empty && PlayerData.playerAge > 0;
		}
	}
}
