/// <summary>
/// Item type ids that the code names; each value equals the ItemID of that item in Data/items.json.
/// </summary>
public enum ItemTypeId
{
	FIRE_PIT = 14,
	SMALL_FIRE = 15,
	MEDIUM_FIRE = 16,
	LARGE_FIRE = 17,
	OCEAN_ID = 18,
	FRESH_WATER = 20,
	FISH_ID = 21,
	MOON_SHELL_FISH_ID = 23,
	LEMON_TREE_ID = 40,
	SUNTAN_LOTION_FULL = 43,
	SOIL_ID = 45,
	WATER_BARRIER_ID = 46,
	IRRIGATION_SYSTEM_ID = 47,
	WELL = 48,
	RAIN_TIKI_ID = 49,
	RAIN_ID = 50,
	TIME_TIKI_ID = 51,
	PHONE = 55,
	PHONE_HOME_ID = 71,
	HUT = 105,
}
