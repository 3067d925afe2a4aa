/// <summary>
/// Hex directions, clockwise from +y as Tile.adjacentTile reads them; NONE is 0.
/// </summary>
public enum Direction
{
	NONE = 0,
	NORTH = 1,
	NORTHEAST = 2,
	SOUTHEAST = 3,
	SOUTH = 4,
	SOUTHWEST = 5,
	NORTHWEST = 6,
}
