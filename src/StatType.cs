/// <summary>
/// Kinds of per-day count; Stat.adjust stores each under its enum name.
/// </summary>
public enum StatType
{
	HOURS_SLEPT,
}
