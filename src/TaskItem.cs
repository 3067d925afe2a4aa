/*
 * One component row of a task: init takes the type and required quantity from a recipe entry, and
 * refreshCount reads the type's available count and then updates the number, colour and checkmark.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TaskItem : MonoBehaviour
{
    public Image image;
    public TextMeshProUGUI label;
    public GameObject checkmark;

    [System.NonSerialized]
    public ItemType itemType;

    [System.NonSerialized]
    public int achievedCount;

    [System.NonSerialized]
    public int goalCount;

    [System.NonSerialized]
    public Task parentTask;

    public bool isComplete
    {
        get
        {
            // A goal of zero always counts as complete.
            return achievedCount >= goalCount;
        }
    }

    public void init(BOMItem bomItem)
    {
        itemType = bomItem.type;
        goalCount = bomItem.quantity;
        image.sprite = itemType.sprite;
    }

    public void refreshCount()
    {
        achievedCount = itemType.availableCount;

        if (isComplete)
        {
            // Once the goal is met only the goal shows, e.g. 5 in yellow; otherwise the row shows
            // progress, e.g. 3/5 in white.
            label.text = string.Format("{0}", goalCount);
            label.color = SWAPColor.yellow;
        }
        else
        {
            label.text = string.Format("{0}/{1}", achievedCount, goalCount);
            label.color = Color.white;
        }

        checkmark.SetActive(isComplete);
    }
}
