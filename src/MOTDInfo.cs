using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Built from one server JSON entry; the constructor adds every instance to the static list all, so
/// constructing one always registers it.
/// </summary>
public class MOTDInfo
{
	/// <summary>
	/// Used only when the JSON has no imageUrl key.
	/// </summary>
	private const string DEFAULT_IMAGE_URL = "motd_default_image.png";

	public string id;
	public string message;
	public string buttonText;
	public DynamicAction action;
	public string imageUrl;
	public WWW www; //When preloading the image, we store a reference to the WWW object here.
	
	//Display Restrictions
	//Controls when this MOTD is shown in relation to other applicable MOTDs.
	//The lowest priorty number of all the currently applicable MOTDs is shown first.
	private int priority;
	//Will be used to disable the MOTD completely.
	private bool isEnabled;
	/// <summary>
	/// An empty array means any day; values are compared with (int)DayOfWeek, where Sunday is 0.
	/// </summary>
	private int[] daysOfWeek;
	//Should be something like "1.1.0" or "1.1"
	private VersionNumber minVersion;
	//A new MOTD will not be shown if the last viewing of one with the same ID was less than cooldownHours
	private int cooldownHours = 48;
	//An optional expiration DateTime.
	//If not present, the MOTD is valid until the client no longer requests it.
	private DateTime expirationDateTime = DateTime.MaxValue;
	
	/// <summary>
	/// The constructor applies its own defaults, so a missing cooldownHours becomes 0 rather than
	/// the field's 48, and a missing isEnabled leaves the MOTD disabled.
	/// </summary>
	public MOTDInfo(JSON json)
	{
		id = json.getString("id", string.Empty, true);
		message = json.getString("message", string.Empty, true);
		buttonText = json.getString("buttonText", string.Empty, true);
		// An empty or unrecognized action string yields null, which shouldShow rejects.
		action = DynamicAction.create(json.getString("action", string.Empty, true));
		imageUrl = json.getString("imageUrl", DEFAULT_IMAGE_URL, true);
		
		//Display Restrictions
		isEnabled = json.getBool("isEnabled", false);
		priority = json.getInt("priority", 0);
		cooldownHours = json.getInt("cooldownHours", 0);
		daysOfWeek = json.getIntArray("daysOfWeek");
		
		string minVersionString = json.getString("minVersion", string.Empty, true);
		if (minVersionString != string.Empty)
		{
			minVersion = new VersionNumber(minVersionString);
		}
		
		string expirationDateTimeString = json.getString("expirationDateTime", string.Empty, true);
		if (expirationDateTimeString != string.Empty)
		{
			// DateTime.Parse follows the device culture and throws on a malformed string, which
			// aborts construction before the entry is added to all.
			expirationDateTime = DateTime.Parse(expirationDateTimeString);
		}
		
		// Nothing removes entries here, so parsing the same data twice adds duplicates.
		all.Add(this);
	}
	
	public string lastShownPrefKey
	{
		get
		{
			// One preference key per id, so two MOTDs sharing an id share one cooldown.
			return string.Format("motd_last_show_time_{0}", id);
		}
	}
	
	/// <summary>
	/// Ascending order: a lower priority number sorts first, and equal priorities compare as 0.
	/// </summary>
	public static int sortByPriority(MOTDInfo a, MOTDInfo b)
	{
		return a.priority.CompareTo(b.priority);
	}
	
	/// <summary>
	/// Should an MOTD be presented to the player?
	/// Will print the reason to the console that it shouldn't be shown.
	/// </summary>
	public bool shouldShow
	{
		get
		{
			if (action == null)
			{
				Debug.LogFormat("Not showing MOTD {0} because it doesn't have a recognized dymamic action.", id);
				return false;
			}
			
			if (!isEnabled)
			{
				Debug.LogFormat("Not showing MOTD {0} because it is disabled.", id);
				return false;
			}
			
			if (minVersion != null && Game.instance.thisVersion < minVersion)
			{
				Debug.LogFormat("Not showing MOTD {0} because it requires a higher version {1}", id, minVersion);
				return false;
			}
			
			// Compared in local time; a parsed value without a zone is read as local.
			if (expirationDateTime < DateTime.Now)
			{
				Debug.LogFormat("Not showing MOTD {0} because it has expired.", id);
				return false;
			}

			if (action != null && !action.isValid)
			{	
				Debug.LogFormat("Not showing MOTD {0} because the dynamic action is invalid.", id);
				return false;
			}
			
			// A missing daysOfWeek key must still give a non-null array here, or this line throws.
			if (daysOfWeek.Length > 0)
			{
				//Is the current day of the week in our list?
				int index = Array.IndexOf(daysOfWeek, (int)DateTime.Now.DayOfWeek);
				if (index == -1)
				{
					Debug.LogFormat("Not showing MOTD {0} because it's not the right day of the week.", id);
					return false;
				}
			}

			string lastSeenString = PlayerPrefs.GetString(lastShownPrefKey, string.Empty);
			if (lastSeenString != string.Empty)
			{
				DateTime lastSeenDateTime = DateTime.Parse(lastSeenString);
				// Truncated to whole hours, so with cooldownHours 48, 47.9 hours counts as 47 and
				// is still blocked.
				int hours = (int)(DateTime.Now - lastSeenDateTime).TotalHours;
				if (hours < cooldownHours)
				{
					Debug.LogFormat("Not showing MOTD {0} because the cooldown is {1}/{2}. lastSeen string: {3}", id, hours, cooldownHours, lastSeenDateTime);
					return false;
				}
			}
			
			return true;
		}
	}

	/// <summary>Stores the last time this MOTD was shown to the player as a preference</summary>
	public void markAsShown()
	{
		//Save the current time as the last time we have shown this MOTD to the player.
		PlayerPrefs.SetString(lastShownPrefKey, DateTime.Now.ToString());
		// Saved at once so the cooldown holds even if the app is killed right after showing.
		PlayerPrefs.Save();
	}
	
	/// <summary>Completely removes a a stored preference of the last time this MOTD was shown.</summary>
	public void clearMarkAsShown()
	{
		PlayerPrefs.DeleteKey(lastShownPrefKey);
	}

	public static List<MOTDInfo> all = new List<MOTDInfo>();
}
