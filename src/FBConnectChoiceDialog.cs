/*
 * Offers three choices on top of any open dialog. The pick is recorded as "cancel", "device" or
 * "facebook" under "choice" in args, which Dialogs hands to the caller's callback after closing.
 */
using System.Collections.Generic;
using TMPro;

public class FBConnectChoiceDialog : Dialog
{
    public static void showDialog(string existingPlayerId, DialogCallbackDelegate callback)
    {
        Dictionary<string, object> args = new Dictionary<string, object>
        {
            {
                "existingPlayerId",
                existingPlayerId
            }
        };
        Dialogs.instance.show("FB Connect Choice", args, callback, true);
    }

    public void chooseCancel()
    {
        this.chooseOption("cancel");
    }

    public void chooseDevice()
    {
        this.chooseOption("device");
    }

    public void chooseFacebook()
    {
        this.chooseOption("facebook");
    }

    private void chooseOption(string choice)
    {
        Sound.play("Button");
        // Written before close so the callback sees it.
        this.args["choice"] = choice;
        Dialogs.instance.close();
    }
}
