using System.Collections.Generic;
using System.Text;

/// <summary>
/// Per-day counts kept in memory, by InGame day: items created and consumed by name, hours slept.
/// </summary>
public static class Stat
{
	static Dictionary<int, Dictionary<string, int>> days = new Dictionary<int, Dictionary<string, int>>();

	/// <summary>
	/// Counts one item for the action, e.g. "CREATED" or "CONSUMED".
	/// </summary>
	public static void addItemStats(Item item, string action)
	{
		add(string.Format("{0} {1}", action, item.type.name), 1);
	}

	public static void adjust(StatType type, int amount)
	{
		add(type.ToString(), amount);
	}

	static void add(string stat, int amount)
	{
		int day = InGame.instance.day;
		if (!days.ContainsKey(day))
		{
			days[day] = new Dictionary<string, int>();
		}
		int count;
		days[day].TryGetValue(stat, out count);
		days[day][stat] = count + amount;
	}

	/// <summary>
	/// One line per count of the day before the current one.
	/// </summary>
	public static string debugYesterdaysStats()
	{
		Dictionary<string, int> stats;
		if (!days.TryGetValue(InGame.instance.day - 1, out stats))
		{
			return "No stats for yesterday.";
		}
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, int> pair in stats)
		{
			sb.AppendLine(string.Format("{0}: {1}", pair.Key, pair.Value));
		}
		return sb.ToString();
	}
}
