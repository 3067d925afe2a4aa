public static class GameplayData
{
	/// <summary>
	/// Difficulty levels 0..3 (InGame.difficulty); only the first one is named.
	/// </summary>
	public enum Difficulty
	{
		Tutorial = 0,
	}
}
