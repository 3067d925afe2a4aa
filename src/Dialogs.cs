/*
 * Runs every dialog through one scene-wide manager that keeps a stack of open dialogs and a queue
 * of waiting requests. show loads the prefab by name and either opens it at once or queues it.
 * showCoroutine hides the dialog beneath, pushes the new one, fills its args before init and
 * slides it in from the right. close slides the top dialog out to the left, destroys it, pops it
 * and passes its args to the stored callback. It then opens the next queued request, reveals the
 * dialog beneath, or fades the mask out; isClosingOrOpening holds off new opens while an animation
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
    public Dictionary<string, object> args;
    public iTween.EaseType animInEase = iTween.EaseType.easeOutBack;
    public iTween.EaseType animOutEase = iTween.EaseType.easeInBack;
    protected bool isFinishedAnimatingIn;

    public virtual void init()
    {
    }

    public virtual void finishedAnimatingIn()
    {
        isFinishedAnimatingIn = true;
    }

    public virtual void closeCleanup()
    {
    }
}

public class Dialogs : MonoBehaviour
{
    public const float SHOW_TIME = 0.35f;

    private const float CLOSE_TIME = 0.25f;

    private const float MASK_FULL_ALPHA = 0.63f;

    public Image mask;

    private bool isClosingOrOpening;

    private List<QueuedDialog> queue = new List<QueuedDialog>();

    /// <summary>
    /// Open dialogs with the top one last; only the top one stays active.
    /// </summary>
    private List<StackDialog> stack = new List<StackDialog>();

    public bool isShowing
    {
        get
        {
            return (this.currentDialog != null);
        }
    }

    public Dialog currentDialog
    {
        get
        {
            if (this.stack.Count == 0)
            {
                return null;
            }
            return this.stack[this.stack.Count - 1].dialog;
        }
    }

    public DialogCallbackDelegate currentCallback
    {
        get
        {
            if (this.stack.Count == 0)
            {
                return null;
            }
            return this.stack[this.stack.Count - 1].callback;
        }
    }

    public static Dialogs instance { get; private set; }

    private void Awake()
    {
        Dialogs.instance = this;
        this.setMaskAlpha(0f);
    }

    public void show(QueuedDialog queued)
    {
        this.show(queued.dialogType, queued.args, queued.callback, queued.shouldAddToStack);
    }

    public void show(string dialogType, Dictionary<string, object> args = null, DialogCallbackDelegate callback = null, bool shouldAddToStack = false)
    {
        // An unknown dialog type only logs a warning, and nothing is queued.
        GameObject dialogPrefab = Resources.Load("Dialog Prefabs/" + dialogType) as GameObject;
        if (dialogPrefab == null)
        {
            Debug.LogWarningFormat("Could not find dialog prefab: {0}", new object[]
            {
                dialogType
            });
            return;
        }
        // A request waits while an animation runs, or while a dialog is open and the request does
        // not stack. Stacking requests go to the front of the queue and plain ones to the back.
        if (this.isClosingOrOpening || (this.isShowing && !shouldAddToStack))
        {
            QueuedDialog queued = new QueuedDialog(dialogType, args, callback, shouldAddToStack);
            if (shouldAddToStack)
            {
                this.queue.Insert(0, queued);
            }
            else
            {
                this.queue.Add(queued);
            }
            return;
        }
        this.isClosingOrOpening = true;
        base.StartCoroutine(this.showCoroutine(dialogPrefab, args, callback));
    }

    private IEnumerator showCoroutine(GameObject prefab, Dictionary<string, object> args, DialogCallbackDelegate callback)
    {
        Dialog dialog = Common.instantiateWithComponent<Dialog>(prefab, base.transform);
        if (dialog == null)
        {
            this.isClosingOrOpening = false;
            yield break;
        }
        if (args == null)
        {
            args = new Dictionary<string, object>();
        }
        // The dialog beneath is deactivated rather than destroyed so close can reveal it again;
        // the mask fades in only for the first dialog.
        if (this.isShowing)
        {
            this.currentDialog.gameObject.SetActive(false);
        }
        else
        {
            this.showMask(true);
        }
        this.stack.Add(new StackDialog(dialog, callback));
        // args is set before init because dialogs read it there, and a null args was already
        // replaced by an empty dictionary so writes such as args["choice"] work.
        dialog.args = args;
        dialog.init();
        // Starts one effective screen width to the right and tweens local x to 0 over SHOW_TIME.
        Common.setX(dialog.transform, MobileDevice.effectiveScreenWidth, Space.World);
        iTween.MoveTo(dialog.gameObject, iTween.Hash(new object[]
        {
            "x",
            0,
            "time",
            SHOW_TIME,
            "islocal",
            true,
            "easetype",
            dialog.animInEase
        }));
        yield return new WaitForSeconds(SHOW_TIME);
        // An extra frame after the wait gives the tween time to end before finishedAnimatingIn
        // runs.
        yield return null;
        dialog.finishedAnimatingIn();
        this.isClosingOrOpening = false;
        yield break;
    }

    public void close(Dialog whatDialog = null)
    {
        this.isClosingOrOpening = true;
        base.StartCoroutine(this.closeCoroutine(whatDialog));
    }

    /// <summary>
    /// Closes whatDialog, or the top dialog when none is given; a dialog below the top is removed
    /// without the slide-out or the sound.
    /// </summary>
    public IEnumerator closeCoroutine(Dialog whatDialog = null)
    {
        if (whatDialog == null)
        {
            whatDialog = this.currentDialog;
        }
        if (whatDialog == null)
        {
            this.isClosingOrOpening = false;
            yield break;
        }
        StackDialog stackDialog = null;
        foreach (StackDialog stackedDialog in this.stack)
        {
            if (stackedDialog.dialog == whatDialog)
            {
                stackDialog = stackedDialog;
                break;
            }
        }
        if (stackDialog == null)
        {
            this.isClosingOrOpening = false;
            Debug.LogWarningFormat("Cound not find dialog {0} in the stack.", new object[]
            {
                whatDialog.name
            });
            yield break;
        }
        if (whatDialog == this.currentDialog)
        {
            iTween.MoveTo(whatDialog.gameObject, iTween.Hash(new object[]
            {
                "x",
                -MobileDevice.effectiveScreenWidth,
                "time",
                CLOSE_TIME,
                "islocal",
                true,
                "easetype",
                whatDialog.animOutEase
            }));
            yield return new WaitForSeconds(CLOSE_TIME);
            Sound.play("Close Menu");
            yield return null;
        }
        // Unity compares a destroyed object equal to null, so this exits if the dialog was
        // destroyed during the slide-out, as killAllDialogs does.
        if (whatDialog == null)
        {
            this.isClosingOrOpening = false;
            yield break;
        }
        whatDialog.closeCleanup();
        UnityEngine.Object.Destroy(whatDialog.gameObject);
        this.stack.Remove(stackDialog);
        if (stackDialog.callback != null)
        {
            // The callback runs while isClosingOrOpening is still true, so any dialog it opens is
            // queued and then picked up by showNextInQueue below.
            yield return null;
            stackDialog.callback(whatDialog.args);
        }
        this.isClosingOrOpening = false;
        // StartCoroutine runs showCoroutine up to its first yield, so a queued dialog opened here
        // is normally already on the stack, and the mask stays.
        if (!this.showNextInQueue() && this.stack.Count > 0)
        {
            this.currentDialog.gameObject.SetActive(true);
        }
        else if (this.stack.Count == 0)
        {
            this.showMask(false);
            this.finishedClosingDialogs();
        }
        yield break;
    }

    /// <summary>
    /// Only the head of the queue counts: a plain request waits for an empty stack, while a
    /// stacking one opens on top. Example: with one dialog open and a plain request at the head,
    /// this returns false.
    /// </summary>
    private bool showNextInQueue()
    {
        if (this.queue.Count == 0)
        {
            return false;
        }
        QueuedDialog queued = this.queue[0];
        if (this.stack.Count > 0 && !queued.shouldAddToStack)
        {
            queued = null;
        }
        if (queued != null)
        {
            this.queue.Remove(queued);
            this.show(queued);
            return true;
        }
        return false;
    }

    private void finishedClosingDialogs()
    {
    }

    private void showMask(bool isShowing)
    {
        // Fades from the current alpha to 0.63 over SHOW_TIME, or to 0 over CLOSE_TIME; iTween
        // calls setMaskAlpha by name on each update.
        float to = (!isShowing) ? 0f : MASK_FULL_ALPHA;
        float time = (!isShowing) ? CLOSE_TIME : SHOW_TIME;
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
        {
            "from",
            this.mask.color.a,
            "to",
            to,
            "time",
            time,
            "onupdate",
            "setMaskAlpha"
        }));
    }

    private void setMaskAlpha(float alpha)
    {
        // Switches the mask object off at alpha 0 and on at any higher alpha.
        this.mask.gameObject.SetActive(alpha > 0f);
        Common.setAlpha(this.mask, alpha);
    }

    /// <summary>
    /// Destroys open dialogs without animation, closeCleanup or callbacks, clears the queue and
    /// hides the mask at once.
    /// </summary>
    public void killAllDialogs()
    {
        this.queue.Clear();
        while (this.stack.Count > 0)
        {
            UnityEngine.Object.Destroy(this.stack[0].dialog.gameObject);
            this.stack.RemoveAt(0);
        }
        this.setMaskAlpha(0f);
    }
}

public class StackDialog
{
    public Dialog dialog;

    public DialogCallbackDelegate callback;

    public StackDialog(Dialog dialog, DialogCallbackDelegate callback)
    {
        this.dialog = dialog;
        this.callback = callback;
    }
}

/// <summary>
/// Holds the parameters of a show call that had to wait, so show(QueuedDialog) can replay them.
/// </summary>
public class QueuedDialog
{
    public Dictionary<string, object> args;

    public DialogCallbackDelegate callback;

    public bool shouldAddToStack;

    public string dialogType = string.Empty;

    public QueuedDialog(string dialogType, Dictionary<string, object> args, DialogCallbackDelegate callback, bool shouldAddToStack)
    {
        this.dialogType = dialogType;
        this.args = args;
        this.callback = callback;
        this.shouldAddToStack = shouldAddToStack;
    }
}
