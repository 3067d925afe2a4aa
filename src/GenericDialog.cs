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

    public static void showDialog(string message, string buttonText0 = "", string buttonText1 = "", DialogCallbackDelegate callback = null, DialogCallbackDelegate preCloseCallback = null, bool shouldAddToStack = true)
    {
        Color c = SWAPColor.defaultButtonColor;
        Color c2 = c;
        // Colors are picked by comparing the label to the localized "Yes" and "No"; any other
        // label keeps the default color.
        if (buttonText0 == Localize.text("Yes", new object[0]))
        {
            c = SWAPColor.yesButtonColor;
        }
        if (buttonText1 == Localize.text("Yes", new object[0]))
        {
            c2 = SWAPColor.yesButtonColor;
        }
        if (buttonText0 == Localize.text("No", new object[0]))
        {
            c = SWAPColor.noButtonColor;
        }
        if (buttonText1 == Localize.text("No", new object[0]))
        {
            c2 = SWAPColor.noButtonColor;
        }
        GenericDialog.showDialog(message, new GenericDialog.ButtonOption(buttonText0, c), new GenericDialog.ButtonOption(buttonText1, c2), callback, preCloseCallback, shouldAddToStack);
    }

    /// <summary>
    /// buttonOption0 must not be null, because init reads its text without a check.
    /// </summary>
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
        GenericDialog.ButtonOption buttonOption = this.args["buttonOption0"] as GenericDialog.ButtonOption;
        GenericDialog.ButtonOption buttonOption2 = this.args["buttonOption1"] as GenericDialog.ButtonOption;
        string text = buttonOption.text;
        string text2 = (buttonOption2 != null) ? buttonOption2.text : string.Empty;
        this.button0Label.text = text;
        this.button1Label.text = text2;
        this.button0BG.color = buttonOption.color;
        if (buttonOption2 != null)
        {
            this.button1BG.color = buttonOption2.color;
        }
        // A button with empty text is hidden. If both are empty, only the close button shows,
        // giving a message-only dialog.
        this.button0BG.transform.parent.gameObject.SetActive(text != string.Empty);
        this.button1BG.transform.parent.gameObject.SetActive(text2 != string.Empty);
        this.closeButton.SetActive(text == string.Empty && text2 == string.Empty);
    }

    /// <summary>
    /// choice is the button number (0 or 1), or -1 for the close button. preCloseCallback runs
    /// before the close animation, while this dialog is still on top.
    /// </summary>
    private void close(int choice)
    {
        Sound.play("Button");
        this.args["choice"] = choice;
        DialogCallbackDelegate dialogCallbackDelegate = this.args["preCloseCallback"] as DialogCallbackDelegate;
        if (dialogCallbackDelegate != null)
        {
            dialogCallbackDelegate(this.args);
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
