/*
 * Shows a thought bubble suggesting one item to make during the early days on tutorial difficulty,
 * and turns a tap on it into a task. The item is picked by priority: a fire pit when none exists,
 * no fire burns and there is no storm; otherwise a small fire; otherwise raw fish when hungry or a
 * coconut or coconut half when thirsty. One timer spaces out re-evaluations and a longer one
 * delays them after a tap. init must run first because it creates both timers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ThoughtBubble : MonoBehaviour, IPointerClickHandler {

    private const int DISPLAY_DELAY = 5;
    private const int DISPLAY_AFTER_TOUCH_DELAY = 15;

    public GameObject iconParent;
    public SpriteRenderer icon;

    private ItemType thoughtItemType;
    private GameTimer lastThoughtBubbleTimer;
    private GameTimer lastThoughtBubbleTouchTimer;


    public bool isActive { get { return iconParent.activeSelf; } }
    private TasksUI tasks { get { return InGame.instance.ui.tasks; } }

    public void init() {
        lastThoughtBubbleTimer = new GameTimer(DISPLAY_DELAY);
        lastThoughtBubbleTouchTimer = new GameTimer(DISPLAY_AFTER_TOUCH_DELAY);
        gameObject.SetActive(false);
	}

	public void determineThoughtBubble() {
		// Any of these conditions leaves the current bubble untouched and also skips the timer
		// reset at the end.
		if (InGame.instance.createMeter.isBusy ||
            !lastThoughtBubbleTimer.isExpired ||
            !lastThoughtBubbleTouchTimer.isExpired ||
            InGame.instance.day > 5 ||
			InGame.instance.difficulty > (int)GameplayData.Difficulty.Tutorial ||
			!Tutorial.hasSeen("minimap"))
		{
			return;
		}

		ItemType previousItemType = thoughtItemType;
		thoughtItemType = null;
		bool activeFire = Item.itemExists(ItemType.smallFire) || Item.itemExists(ItemType.mediumFire) || Item.itemExists(ItemType.largeFire);

		if (!Item.itemExists(ItemType.firePit) && !activeFire && InGame.instance.storm.level == 0) {
            if (!tasks.hasAnyTaskForItem(ItemType.firePit)) {
                thoughtItemType = ItemType.firePit;
            }
        }
		else if (!activeFire && InGame.instance.storm.level == 0 && !tasks.hasAnyTaskForItem(ItemType.smallFire)) {
            thoughtItemType = ItemType.smallFire;
        }
		else {
			ItemType fish = ItemType.find("Raw Fish");
			ItemType coconut = ItemType.find("Coconut");
			ItemType coconutHalf = ItemType.find("Coconut Half");

			if (InGame.instance.player.nutrition == 0 && fish.availableCount == 0 && !tasks.hasAnyTaskForItem(fish)) {
                thoughtItemType = fish;
			}
			// Thirst is checked after hunger, so when both are zero a coconut choice overwrites
			// the fish.
			if (InGame.instance.player.hydration == 0) {
				if (coconut.availableCount == 0) {
					if (!tasks.hasAnyTaskForItem(coconut)) {
                        thoughtItemType = coconut;
                    }
				}
				else if (coconutHalf.availableCount == 0 && !tasks.hasAnyTaskForItem(coconutHalf)) {
                    thoughtItemType = coconutHalf;
                }
			}
		}
		
		if (thoughtItemType != null) {
			// The sprite and visibility are only set when the choice changes, so an unchanged
			// choice leaves the bubble as it is.
			if (previousItemType != thoughtItemType) {
				icon.sprite = thoughtItemType.sprite;
				iconParent.SetActive(true);
            }
		}
		else if (iconParent.activeSelf) {
			iconParent.SetActive(false);
		}

		lastThoughtBubbleTimer.reset();
	}
    
    public void OnPointerClick(PointerEventData eventData) {
        // With the task list full, the item is offered in the creation list instead of being added
        // as a task.
        if (tasks.hasMaxTasks) {
            InGame.instance.createList.forcedPossibleItems.Add(thoughtItemType);
			InGame.instance.createList.show();
		}
        else {
            tasks.createTask(thoughtItemType, 0);
        }
        hide();

        lastThoughtBubbleTouchTimer.reset();
    }

    public void hide() {
        iconParent.SetActive(false);
        thoughtItemType = null;
    }
}
