/// <summary>
/// NONE is the default for items without a class.
/// </summary>
public enum ItemClass
{
	NONE = 0,
	TREE = 1,
	BOULDER = 2,
	AMPHIBIOUS = 3,
	FIRE = 4,
	GROWINGPLANT = 5,
}
