using System;

/// <summary>
/// Only the first two colon-separated parts are used, so "url:a:b" keeps "a" and drops "b".
/// </summary>
public abstract class DynamicAction
{
	public string actionString { get; private set; }
	public string parameter { get; protected set; } = string.Empty;

	/// <summary>
	/// Parses an action string and returns an instance of DynamicAction that can be executed later.
	/// Should be something like "update", "url:privacy_policy" or "purchase:iap_10_gold_coins"
	/// </summary>
	public static DynamicAction create(string actionString)
	{
		// Empty means no action; create returns null and logs nothing. A null string throws on
		// Contains.
		if (actionString == string.Empty)
		{
			return null;
		}
		
		DynamicAction action = null;
		string parameter = string.Empty;
		
		if (actionString.Contains(":"))
		{
			// "purchase:" gives an empty parameter; the type is still built and its isValid
			// decides.
			string[] split = actionString.Split(':');
			actionString = split[0];
			parameter = split[1];
		}
		
		switch (actionString)
		{
		case "purchase": action = new DynamicActionPurchase(); break;
		case "url": action = new DynamicActionUrl(); break;
		case "update": action = new DynamicActionUpdate(); break;
		case "facebook_connect": action = new DynamicActionFacebookConnect(); break;
		// Unknown names return null after a warning, so callers must handle null.
		default: UnityEngine.Debug.LogWarningFormat("Unknown DynamicAction: {0}", actionString); break;
		}
		
		if (action != null)
		{
			action.init(actionString, parameter);
		}
		
		return action;
	}

	protected virtual void init(string actionString, string param)
	{
		this.actionString = actionString;
		parameter = param;
	}
	
	/// <summary>
	/// Returns true if this action can be executed.
	/// </summary>
	public virtual bool isValid
	{
		get
		{
			return true;
		}
	}

	public virtual string getActionText()
	{
		return string.Empty;
	}
	
	/// <summary>Performs the action.</summary>
	public abstract void execute();
}
