/*
 * Presents one crafting goal as a UI panel: init copies an item type's chosen recipe into one
 * TaskItem row per distinct component type, and refresh recomputes completion from those rows and
 * then cascades down through dependentTasks. Tasks form a tree through parentTask and
 * dependentTasks; getTopLevel walks up to the root, and activateNextDependency walks down to show
 * a leaf. Clicking a complete task asks the create meter to build the item; clicking an incomplete
 * one opens the create list, forced to this item and recipe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Task : MonoBehaviour
{
    public TaskItem itemTemplate;
    public TextMeshProUGUI label;
    public Image itemIcon;
    public GameObject readyUI;

    [System.NonSerialized] public Task parentTask;
    [System.NonSerialized] public ItemType itemType;
    [System.NonSerialized] public bool isComplete;
    [System.NonSerialized] public List<Task> dependentTasks = new List<Task>();
    [System.NonSerialized] public List<TaskItem> items = new List<TaskItem>();

    /// <summary>
    /// Index into itemType.bomSet that selects the recipe this task tracks; it is also saved and
    /// used on click.
    /// </summary>
    private int bomIndex = -1;

    public Task()
    {

    }

    void Awake()
    {
        itemTemplate.gameObject.SetActive(false);
        readyUI.SetActive(false);
    }

    public void init(ItemType itemType, int bomIndex, Task parentTask = null)
    {
        this.bomIndex = bomIndex;
        this.itemType = itemType;
        this.parentTask = parentTask;
        gameObject.name = string.Format("Task: {0}", itemType.name);

        if (parentTask != null)
        {
            // Registering with the parent is what lets the parent's refresh and
            // activateNextDependency reach this task.
            parentTask.dependentTasks.Add(this);
        }

        itemIcon.sprite = itemType.sprite;
        setLabel();

        // Copied so that removing dummy and repeated entries below leaves the recipe itself
        // unchanged.
        List<BOMItem> bomItems = new List<BOMItem>(itemType.bomSet[bomIndex].items);

        for (int i = 0; i < bomItems.Count; i++)
        {
            BOMItem currentBOMItem = bomItems[i];

            if (currentBOMItem.isDummy)
            {
                bomItems.RemoveAt(i);
                i--;
                continue;
            }

            TaskItem newTaskItem = Common.createItemForLayout(itemTemplate, items);

            newTaskItem.init(currentBOMItem);

            // make sure not duplicate
            for (int k = i; k < bomItems.Count; k++)
            {
                if (currentBOMItem.type == bomItems[k].type)
                {
                    bomItems.RemoveAt(k);
                    k--;
                }
            }
            // The inner loop starts at k = i, so it has already removed entry i; stepping back
            // keeps the next type from being skipped. Example: wood x2, stone x1, wood x3 yields a
            // wood row with goal 2 and a stone row with goal 1, because a later repeat is only
            // removed.
            i--;
        }
        refresh();
    }

    public void refresh()
    {
        bool wasComplete = isComplete;

        // Starts true, so a task with no rows counts as complete.
        isComplete = true;
        foreach (TaskItem taskItem in items)
        {
            taskItem.refreshCount();
            if (!taskItem.isComplete)
            {
                isComplete = false;
            }
        }

        readyUI.SetActive(isComplete);

        if (!wasComplete && isComplete)
        {
            setLabel();
        }
        else if (wasComplete && !isComplete)
        {
            setLabel();
        }

        // Refreshing a root therefore refreshes its whole subtree.
        foreach (Task dependentTask in dependentTasks)
        {
            dependentTask.refresh();
        }
    }

    void setLabel()
    {
        if (isComplete)
        {
            label.text = Localize.text("Ready to create\n{0}", itemType.localizedName);
        }
        else
        {
            Task topLevel = getTopLevel();

            // An incomplete subtask names the root task's item, not its own.
            label.text = Localize.text("Items needed for\n{0}:", topLevel.itemType.localizedName);
        }
    }

    public void click()
    {
        if (isComplete)
        {
            InGame.instance.createMeter.createItem(new PossibleItem(itemType, bomIndex));
        }
        else if (itemType != null)
        {
            InGame.instance.createList.forcedPossibleItems.Add(itemType);
            InGame.instance.createList.forcedPossibleItemBomIndex = bomIndex;
            InGame.instance.createList.show();
        }
    }

    public Task getTopLevel()
    {
        Task currentTask = this;

        while (currentTask.parentTask != null)
        {
            currentTask = currentTask.parentTask;
        }

        return currentTask;
    }

    /// <summary>
    /// Follows the first dependent at each level down to a task with no dependents, shows that task
    /// and returns it.
    /// </summary>
    public Task activateNextDependency()
    {
        if (dependentTasks.Count == 0)
        {
            gameObject.SetActive(true);
            return this;
        }
        else
        {
            foreach (Task task in dependentTasks)
            {
                Task result = task.activateNextDependency();
                if (result != null)
                {
                    return result;
                }
            }
        }
        return null;
    }

    public bool hasItemWithDependencies
    {
        get
        {
            foreach (TaskItem taskItem in items)
            {
                // Fire types that already exist in the world skip to the next row; for the other
                // fire types, break only leaves the switch, so they go on to the recipe check.
                switch ((ItemTypeId)taskItem.itemType.itemId)
                {
                    case ItemTypeId.SMALL_FIRE:
                    case ItemTypeId.MEDIUM_FIRE:
                    case ItemTypeId.LARGE_FIRE:
                    case ItemTypeId.FIRE_PIT:
                        if (Item.itemExists(taskItem.itemType))
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                }

                List<BOM> bomSet = taskItem.itemType.bomSet;

                // The first remaining row that has any recipe decides the result: false if any
                // component of any of its recipes can be deconstructed, otherwise true. Rows
                // without recipes are passed over.
                if (bomSet.Count > 0)
                {
                    foreach (BOM bom in bomSet)
                    {
                        foreach (BOMItem bomItem in bom.items)
                        {
                            if (bomItem.type.canDeconstruct)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
    }

    public Dictionary<string, int> getSaveInfo()
    {
        Dictionary<string, int> taskToSave = new Dictionary<string, int>();

        taskToSave.Add("itemTypeId", itemType.itemId);
        taskToSave.Add("bomIndex", bomIndex);

        return taskToSave;
    }
}
