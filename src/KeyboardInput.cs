/// <summary>
/// Game calls update every frame; the game has no keyboard controls, so it reads nothing.
/// </summary>
public static class KeyboardInput
{
	public static void update()
	{
	}
}
