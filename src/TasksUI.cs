/*
 * Owns every Task panel and caps the player at MAX_TASKS root tasks. Three lists hold the state:
 * allTasks has every panel, topLevelTasks holds the roots, and activeTasks holds the tasks
 * currently shown through activateNextDependency. createTask builds either a root or a subtask
 * under a given parent. destroyTask tears down a subtree and then shows the root's next leaf, and
 * only active tasks are saved.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TasksUI : MonoBehaviour
{
    const int MAX_TASKS = 2;

    public GameObject display;
    public Task taskTemplate;

    /// <summary>
    /// Frame number of the most recent createTask call that built a new task.
    /// </summary>
    public int taskCreatedFrame { get; private set; }

    private List<Task> allTasks = new List<Task>();
    private List<Task> topLevelTasks = new List<Task>();

    private List<Task> activeTasks = new List<Task>();

    void Awake()
    {
        taskTemplate.gameObject.SetActive(false);
    }

    public Task createTask(ItemType itemType, int bomIndex, Task parentTask = null, bool doShowMessage = true)
    {
        // Asking for an item that already has a root task returns that task, even when a parent
        // was given.
        foreach (Task task in topLevelTasks)
        {
            if (task.itemType == itemType)
            {
                return task;
            }
        }

        // The limit applies to roots only; subtasks can still be added at the cap.
        if (hasMaxTasks && parentTask == null)
        {
            Message.show(Localize.text("You already have {0} active tasks.", MAX_TASKS));
            Tutorial.show("taskLimit");
            return null;
        }

        Task newTask = Common.createItemForLayout(taskTemplate, allTasks);

        if (parentTask == null)
        {
            topLevelTasks.Add(newTask);
        }

        newTask.init(itemType, bomIndex, parentTask);

        if (parentTask == null)
        {
            // A new root has no dependents yet, because subtasks register during their own init,
            // so this adds the root itself.
            activeTasks.Add(newTask.activateNextDependency());
            InGame.instance.createList.makePossibleBOMList();

            if (doShowMessage)
            {
                Message.show(Localize.text("New Task Started"));
                Sound.play("Task Start");
            }
        }

        taskCreatedFrame = Time.frameCount;

        return newTask;
    }

    public bool hasActiveTaskForItem(ItemType itemType)
    {
        foreach (Task task in activeTasks)
        {
            if (task.itemType == itemType)
            {
                return true;
            }
        }
        return false;
    }

    public bool hasAnyTaskForItem (ItemType itemType)
    {
        foreach (Task task in allTasks)
        {
            if (task.itemType == itemType)
            {
                return true;
            }
        }
        return false;
    }

    public int activeTaskCount
    {
        get
        {
            return activeTasks.Count;
        }
    }

    public bool hasMaxTasks
    {
        get
        {
            return topLevelTasks.Count == MAX_TASKS;
        }
    }

    public void destroyTask(Task task)
    {
        // Children are removed first; each call takes the child out of this task's list, so index
        // 0 moves on to the next child.
        while (task.dependentTasks.Count > 0)
        {
            destroyTask(task.dependentTasks[0]);
        }

        // For a root this is the task itself, which skips the reactivation below.
        Task topLevel = task.getTopLevel();

        if (task.parentTask != null)
        {
            task.parentTask.dependentTasks.Remove(task);
        }

        allTasks.Remove(task);
        activeTasks.Remove(task);
        topLevelTasks.Remove(task);
        Destroy(task.gameObject);

        if (topLevel != task)
        {
            // Removing a subtask reveals the root's next leaf, which becomes active; once no
            // subtasks are left, that leaf is the root itself.
            activeTasks.Add(topLevel.activateNextDependency());
        }
    }

    public void destroyTaskForItem(ItemType itemType, bool doAllDependencies = false)
    {
        Task taskToDestroy = null;
        // Only active tasks are searched, and the first match wins.
        foreach (Task task in activeTasks)
        {            
            if (task.itemType == itemType)
            {
                taskToDestroy = task;
                break;
            }
        }

        if (taskToDestroy != null)
        {
            if (doAllDependencies)
            {
                // With doAllDependencies set, the whole tree is removed, starting from the root.
                taskToDestroy = taskToDestroy.getTopLevel();
            }

            destroyTask(taskToDestroy);
        }
    }

    public void refresh()
    {
        foreach (Task task in topLevelTasks)
        {
            task.refresh();
        }
    }

    public List<Dictionary<string, int>> getTasksToSave()
    {
        List<Dictionary<string, int>> tasksToSave = new List<Dictionary<string, int>>();

        // Only active tasks are saved, each as its itemTypeId and bomIndex pair.
        foreach (Task task in activeTasks)
        {
            tasksToSave.Add(task.getSaveInfo());
        }

        return tasksToSave;
    }

    public void cleanup()
    {
        // destroyTask removes its argument from allTasks, so the loop ends once the list is empty.
        while (allTasks.Count > 0)
        {
            destroyTask(allTasks[0]);
        }
    }
}
