/*
 * Named UI colors, each rebuilt from its hex string on every read instead of being stored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class SWAPColor
{
    public static Color yellow { get { return Common.colorFromHex("FFEB04"); } }

    public static Color defaultButtonColor { get { return Common.colorFromHex("A57B51"); } }
    public static Color yesButtonColor  { get { return Common.colorFromHex("54FFA3"); } }
    public static Color noButtonColor { get { return Common.colorFromHex("FF5454"); } }
}
