/*
 * Opens the "Please Wait" dialog; the message travels through the args dictionary, and init reads
 * it back under the "message" key.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class PleaseWaitDialog : Dialog
{
	public TextMeshProUGUI label;
		
	public static void showDialog(string message)
	{
		Dictionary<string, object> args = new Dictionary<string, object>()
		{
			{ "message", message }
		};
		Dialogs.instance.show("Please Wait", args, null, true);
	}
	
	public override void init()
	{
		label.text = (string)args["message"];
	}
}
