/*
 * Shows a message with up to two buttons and by default stacks on any open dialog. The static
 * helpers pack the message, both button options and an optional pre-close callback into args,
 * which init reads back. A click stores the button index as "choice" and runs the pre-close
 * callback at once while this dialog is still on top. It then asks Dialogs to close the dialog,
 * after which the regular callback receives the same args.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericDialog : Dialog
{
    public GameObject closeButton;

    public TextMeshProUGUI label;

    public TextMeshProUGUI button0Label;

    public TextMeshProUGUI button1Label;

    public Image button0BG;

    public Image button1BG;

    /// <summary>
    /// A button whose text equals the localized Yes or No gets that colour, and No is checked last
    /// so it wins a tie. Example: ("No", "Yes") gives a no-coloured button 0 and a yes-coloured
    /// button 1.
    /// </summary>
    public static void showDialog(string message, string buttonText0 = "", string buttonText1 = "", DialogCallbackDelegate callback = null, DialogCallbackDelegate preCloseCallback = null, bool shouldAddToStack = true)
    {
        Color button0Color = SWAPColor.defaultButtonColor;
        Color button1Color = button0Color;
        if (buttonText0 == Localize.text("Yes"))
        {
            button0Color = SWAPColor.yesButtonColor;
        }
        if (buttonText1 == Localize.text("Yes"))
        {
            button1Color = SWAPColor.yesButtonColor;
        }
        if (buttonText0 == Localize.text("No"))
        {
            button0Color = SWAPColor.noButtonColor;
        }
        if (buttonText1 == Localize.text("No"))
        {
            button1Color = SWAPColor.noButtonColor;
        }
        GenericDialog.showDialog(message, new GenericDialog.ButtonOption(buttonText0, button0Color), new GenericDialog.ButtonOption(buttonText1, button1Color), callback, preCloseCallback, shouldAddToStack);
    }

    public static void showDialog(string message, GenericDialog.ButtonOption buttonOption0, GenericDialog.ButtonOption buttonOption1 = null, DialogCallbackDelegate callback = null, DialogCallbackDelegate preCloseCallback = null, bool shouldAddToStack = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object>
        {
            {
                "message",
                message
            },
            {
                "buttonOption0",
                buttonOption0
            },
            {
                "buttonOption1",
                buttonOption1
            },
            {
                "preCloseCallback",
                preCloseCallback
            }
        };
        Dialogs.instance.show("Generic", args, callback, shouldAddToStack);
    }

    public override void init()
    {
        this.label.text = (string)this.args["message"];
        // buttonOption0 must be non-null because its text is read; a null buttonOption1 becomes
        // empty text.
        GenericDialog.ButtonOption buttonOption0 = this.args["buttonOption0"] as GenericDialog.ButtonOption;
        GenericDialog.ButtonOption buttonOption1 = this.args["buttonOption1"] as GenericDialog.ButtonOption;
        string button0Text = buttonOption0.text;
        string button1Text = (buttonOption1 != null) ? buttonOption1.text : string.Empty;
        this.button0Label.text = button0Text;
        this.button1Label.text = button1Text;
        this.button0BG.color = buttonOption0.color;
        if (buttonOption1 != null)
        {
            this.button1BG.color = buttonOption1.color;
        }
        // A button is shown only when its text is non-empty, and the close button only when both
        // texts are empty. So ("", "") gives a message with just a close button, which reports
        // choice -1.
        this.button0BG.transform.parent.gameObject.SetActive(button0Text != string.Empty);
        this.button1BG.transform.parent.gameObject.SetActive(button1Text != string.Empty);
        this.closeButton.SetActive(button0Text == string.Empty && button1Text == string.Empty);
    }

    private void close(int choice)
    {
        Sound.play("Button");
        this.args["choice"] = choice;
        DialogCallbackDelegate preCloseCallback = this.args["preCloseCallback"] as DialogCallbackDelegate;
        if (preCloseCallback != null)
        {
            // Runs before the close animation starts, so it can still act on the dialogs below;
            // the regular callback fires only after this dialog is destroyed.
            preCloseCallback(this.args);
        }
        Dialogs.instance.close();
    }

    public void buttonClicked(int buttonNo)
    {
        this.close(buttonNo);
    }

    public void closeClicked()
    {
        this.close(-1);
    }

    /// <summary>
    /// Text and colour for one button; empty text hides the button.
    /// </summary>
    public class ButtonOption
    {
        public string text = string.Empty;

        public Color color = Color.white;

        public ButtonOption(string text, Color color)
        {
            this.text = text;
            this.color = color;
        }

        public ButtonOption(string text, string colorHex)
        {
            this.text = text;
            this.color = Common.colorFromHex(colorHex);
        }
    }
}
