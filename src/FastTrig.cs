/// <summary>
/// Game calls init at start-up; nothing reads trigonometry tables, so there is nothing to build.
/// </summary>
public static class FastTrig
{
	public static void init()
	{
	}
}
