/// <summary>
/// A path search node's list.
/// </summary>
public enum NodeType
{
	OPENED,
	CLOSED,
}
