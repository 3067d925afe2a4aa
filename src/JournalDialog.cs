/*
 * Opens the journal once the create meter is no longer busy. The title uses the previous day's
 * number, and the body comes from Stat.debugYesterdaysStats.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class JournalDialog : Dialog
{
    public TextMeshProUGUI dayLabel;

    public TextMeshProUGUI descriptionLabel;

    public static void showDialog()
    {
        // Uses Game's coroutine host because this static method has no dialog instance to run on.
        Game.instance.StartCoroutine(JournalDialog.showAfterCreate());
    }

    private static IEnumerator showAfterCreate()
    {
        yield return Game.instance.StartCoroutine(InGame.instance.createMeter.waitUntilNotBusy());
        Dialogs.instance.show("Journal");
        yield break;
    }

    public override void init()
    {
        // Example: when the day is 5, the title shows Day 4.
        this.dayLabel.text = Localize.text("Survivor's Journal, Day {0}", new object[]
        {
            InGame.instance.day - 1
        });
        this.descriptionLabel.text = Stat.debugYesterdaysStats();
    }

    public void closeClicked()
    {
        Dialogs.instance.close();
    }
}
