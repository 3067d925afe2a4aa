/// <summary>
/// Saved as int ("AvatarId"); one value per avatar type.
/// </summary>
public enum AvatarTypeId
{
	SAM = 0,
	ALEX = 1,
}
