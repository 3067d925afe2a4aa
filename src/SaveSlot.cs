/*
 * Holds one save-slot button. It forwards clicks to the save-slot screen with itself as the
 * argument and formats the day label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveSlot : MonoBehaviour {

	public Button button;
	public Image background;
	public TextMeshProUGUI dayLabel;
	public Image characterIcon;
	public GameObject unusedLabel;
	public Image lockIcon;
	public TextMeshProUGUI priceLabel;
	[HideInInspector] public bool isSlotUsed;

  public void slotClicked () {
    Game.instance.saveSlotScreen.slotClicked(this);
	}

  public void setDayLabel (int day, int rescuedDay) {
    var text = Localize.text("Day {0}", day);
    // Adds a smaller second line when a rescue day exists. For example, day 12 rescued on day 9
    // gives "Day 12" and then "Rescued on Day 9" at 70% size.
    if (rescuedDay > 0) {
      text += string.Format("\n<size=70%>{0}</size>", Localize.text("Rescued on Day {0}", rescuedDay));
    }
    dayLabel.text = text;
  }
}
