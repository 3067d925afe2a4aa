/// <summary>
/// The island's size in tiles: the map is Map.MAPWIDTH by Map.MAPHEIGHT.
/// </summary>
public static class IslandGenerator
{
	public const int NUM_ROWS = Map.MAPHEIGHT;
	public const int NUM_COLUMNS = Map.MAPWIDTH;
}
