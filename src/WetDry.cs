/// <summary>
/// Three states with values 0, 1 and 2: dry, shallow water, deep water.
/// </summary>
public enum WetDry
{
	DRY,
	SHALLOW_WATER,
	DEEP_WATER,
}
