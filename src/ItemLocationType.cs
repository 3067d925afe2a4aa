/// <summary>
/// Saved as int, so the values stay as they are. UNKNOWN marks a save without the field.
/// </summary>
public enum ItemLocationType
{
	UNKNOWN = -1,
	GROUND = 0,
	INVENTORY = 1,
	ITEM = 2,
	HUT = 3,
}
