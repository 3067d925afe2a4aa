/// <summary>
/// Developer panel: a screen with the log of Unity messages, the journal of yesterday's stats and a
/// time jump. Game hides it at start; a three-finger touch opens it where TouchInput allows.
/// </summary>
public class DevPanel : GameMode
{
	public DevPanelLog log;

	public void journalClicked()
	{
		JournalDialog.showDialog();
	}
}
