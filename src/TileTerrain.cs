/// <summary>
/// Saved as one digit a tile, and (int)terrain indexes Tile.terrainPrefabs, so the values stay 0..9
/// and in this order.
/// </summary>
public enum TileTerrain
{
	DEEP_WATER = 0,
	SHALLOW_WATER = 1,
	SAND = 2,
	GRASS = 3,
	THICK_GRASS = 4,
	DIRT = 5,
}
