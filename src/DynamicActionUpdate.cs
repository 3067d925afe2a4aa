/*
 * Sends the player to the store page, offered only when a latest version is known and is newer
 * than the running one.
 */
using UnityEngine;

public class DynamicActionUpdate : DynamicAction
{
	public override void execute()
	{
		Url.open("google_store");
	}
	
	public override bool isValid
	{
		get
		{
			return 
				Game.instance.latestVersion != null 
				&& Game.instance.thisVersion < Game.instance.latestVersion;
		}
	}
}
