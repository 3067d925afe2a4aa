/*
 * Shows the player's id and offers to reload saved data from the server after a Yes/No
 * confirmation. The confirmation arrives as the generic dialog's close callback, and its args
 * carry the pressed button.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AboutScreenDialog : Dialog
{
    public static void showDialog()
    {
        Dialogs.instance.show("About Screen");
    }

    public TextMeshProUGUI playerIdlabel;

    public override void init()
    {
        playerIdlabel.text = PlayerData.playerId;
    }

    public void closeClicked()
    {
        Sound.play("Button");
        Dialogs.instance.close();
    }

    public void loadFromServerClicked()
    {
        Sound.play("Button");
        GenericDialog.showDialog(Localize.text("load_from_server_confirmation"), Localize.text("No"), Localize.text("Yes"), loadFromServerConfirmation);
    }

    private void loadFromServerConfirmation(Dictionary<string, object> args)
    {
        // Yes is button 1 here. No gives 0 and the close button gives -1, so both return without
        // loading.
        if (Common.getValueWithDefault<int>(args, "choice", 0) != 1)
        {
            return;
        }
        Game.instance.StartCoroutine(SaveDB.loadFromServer());
    }
}
