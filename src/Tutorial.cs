/*
 * Loads tutorial definitions from a JSON asset, decides whether each may be shown, and displays it
 * as a game-pausing overlay with an optional highlighted copy of a named UI object. show starts a
 * coroutine that checks eligibility, waits for the main UI if needed, clones the target UI under
 * the anchor, points the arrow at it and marks the tutorial seen; closeTutorial undoes this and
 * unpauses. Seen ids sit in a set that getSeen and setSeen export and restore. TutorialDef keeps
 * parsed definitions in a static table keyed by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Tutorial : MonoBehaviour {

    private const float NORMAL_ALPHA = 0.5f;
    private const float UI_HIGHLIGHT_ALPHA = 0.5f;
    private const float SHOW_TRANSITION_TIME = 0.5f;


    public TextAsset tutorialData;
    public GameObject display;
    public Image mask;
	public RectTransform boxRect;
    public TextMeshProUGUI label;
    public Transform uiAnchor;
    public Transform arrow;

    /// <summary>
    /// NonSerialized keeps this out of scene data, so it stays false until code enables it.
    /// </summary>
    [NonSerialized]
    public bool isEnabled = false;

    public bool isShowing { get; private set; }
    private GameObject uiObj;
    private GameObject customGameObject;
    private HashSet<string> seenTutorials = new HashSet<string>();


    public static Tutorial instance { get; private set; }
    
    private void Awake() {
        instance = this;

        // Populate tutorial data from json
        JSON json = new JSON(tutorialData.text);
        JSON[] jsonList = json.getJsonArray("tutorials");
        foreach (JSON data in jsonList) {
            new TutorialDef(data);
        }
		// Runs after every definition exists, so prerequisites can name tutorials listed later in
		// the file.
		TutorialDef.bindRequiredSeen();

		// Start off
		display.SetActive(false);
    }


    public static bool hasSeen(string id) {
        // With tutorials disabled every id counts as seen, which also stops addSeen from recording
        // anything.
        return !instance.isEnabled || instance.seenTutorials.Contains(id.ToLower());
    }

    public static void show(string id, bool doForce=false) {
		// The coroutine runs on the Tutorial instance, so that object must be awake and active.
		instance.StartCoroutine(instance.showPrivate(id, doForce));
	}

	private IEnumerator showPrivate(string id, bool doForce) {
        id = id.ToLower();
		TutorialDef tut = shouldShow(id, doForce);
        if (tut == null) {
            yield break;
        }
        isShowing = true;
        // A forced show replaces the highlighted copy of one still displayed.
        if (uiObj != null) {
            Destroy(uiObj);
            uiObj = null;
        }
		if (tut.requiresMainUI) {
			// Polls once per frame until the main UI reports full visibility.
			while (!InGame.instance.ui.isFullyVisible) { yield return null; }
		}
        label.text = tut.text;
        if (tut.ui != String.Empty) {
            GameObject ui = GameObject.Find(tut.ui);
            if (ui == null) {
                Debug.LogWarningFormat("Invalid ui value {0} specified tutorial id {1}", tut.ui, id);
            }
            else {
				RectTransform uiRect = ui.transform as RectTransform;

                // The source is deactivated while cloning so the copy starts inactive, and the
                // copy's tweens are removed before it is activated so they never run.
                ui.gameObject.SetActive(false);
                uiObj = Instantiate(ui, uiAnchor);
                ui.gameObject.SetActive(true);
                iTween[] tweens = uiObj.gameObject.GetComponentsInChildren<iTween>(true);
                foreach (iTween tween in tweens) {
                    Destroy(tween);
                }
				yield return null;  //Need to give gameobject time to init before setting to active

                uiObj.gameObject.SetActive(true);
				RectTransform newUiRect = uiObj.transform as RectTransform;

				// Position, anchors, size and world scale are copied from the original so the
				// clone sits over it.
				uiObj.transform.position = ui.transform.position;
				newUiRect.anchorMin = uiRect.anchorMin;
				newUiRect.anchorMax = uiRect.anchorMax;
				newUiRect.sizeDelta = uiRect.sizeDelta;
				newUiRect.position = uiRect.position;
				Common.SetPivot(newUiRect, new Vector2(0.5f, 0.5f));
				Common.setWorldScale(newUiRect.transform, Common.getWorldScale(ui.transform));
			}
        }
        if (uiObj != null) {
            Debug.LogFormat("uiObj is not null for tutorial {0}", id);
            mask.color = Common.setAlpha(mask.color, UI_HIGHLIGHT_ALPHA);
            arrow.gameObject.SetActive(true);
            arrow.transform.position = uiObj.transform.position;
            // Below world y of 0 the arrow is turned 180 degrees; otherwise it is left unrotated.
            if (arrow.transform.position.y < 0) {
                Common.setZRotation(arrow.transform, 180);
            }
            else {
                Common.setZRotation(arrow.transform, 0);
            }
            Button uiButton = uiObj.GetComponent<Button>();
            if (uiButton != null) {
                // The listener lives on the clone, which is destroyed when the tutorial closes.
                uiButton.onClick.AddListener(closeTutorial);
            }
        }
        else {
            mask.color = Common.setAlpha(mask.color, NORMAL_ALPHA);
            arrow.gameObject.SetActive(false);
		}
		Common.set2DScale(boxRect, 0.75f);
		// The box pops from 75% to full size over half a second.
		iTween.ScaleTo(boxRect.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));

        Sound.play("Tutorial Show");
        Game.instance.isPaused = true;
        // A tutorial is only marked seen when it actually displays, so a rejected show can succeed
        // later.
        addSeen(tut.id);
        display.SetActive(true);
    }

    private TutorialDef shouldShow(string id, bool doForce) {
        id = id.ToLower();
        if (!doForce) {
            // Unforced shows need tutorials enabled, none showing, difficulty 0, no day-count
            // fade, English, the dev panel hidden and no customer-service mode.
            if (!isEnabled || isShowing || InGame.instance.difficulty > 0 || InGame.instance.dayCountFader.isActive || Localize.language != "en" || Game.instance.devPanel.isShowing || Game.isCustomerService) {
                return null;
            }
        }
        TutorialDef tut = TutorialDef.find(id);
        if (tut == null) {
            return null;
        }
        // A forced show also skips the seen and prerequisite checks below.
        if (doForce) {
            return tut;
        }
        if (seenTutorials.Contains(tut.id)) {
            return null;
        }
        // Every prerequisite must already be seen; a tutorial requiring two ids stays hidden while
        // either is missing.
        foreach (TutorialDef reqTut in tut.requiredSeen) {
            if (!seenTutorials.Contains(reqTut.id)) {
                return null;
            }
        }
		return tut;
    }

    public void closeTutorial() {
        if (!isShowing) {
            return;
        }
        Sound.play("Close Menu");
        if (uiObj != null) {
            Destroy(uiObj);
            uiObj = null;
        }
        arrow.gameObject.SetActive(false);
        display.SetActive(false);
        isShowing = false;
        Game.instance.isPaused = false;
    }

    /*  Displays its own gameObject, as well as an optional custom gameObject. */
    public void showCustom(string id, GameObject go, TextMeshProUGUI customLabel) {
        id = id.ToLower();
        // Uses the same unforced checks as show but runs at once and leaves the mask, arrow and
        // display alone.
        TutorialDef tut = shouldShow(id, false);
        if (tut == null) {
            return;
        }
        isShowing = true;
        customGameObject = go;
        customLabel.text = tut.text;
        customGameObject.SetActive(true);

        Sound.play("Tutorial Show");
        Game.instance.isPaused = true;
        addSeen(tut.id);
    }

    /* Turns off its own gameObject, as well as (if given) the custom one */
    public void closeCustom() {
        // Unlike closeTutorial, this plays the sound and unpauses even when nothing is showing.
        Sound.play("Close Menu");
        if (customGameObject != null) {
            customGameObject.SetActive(false);
        }
        customGameObject = null;
        isShowing = false;
        Game.instance.isPaused = false;
    }


    public List<string> getSeen() {
		return System.Linq.Enumerable.ToList(seenTutorials);
    }

    public void setSeen(string[] seenIds) {
        // Ids are stored as given, while hasSeen lowercases its query, so restored ids must
        // already be lowercase to match.
        Common.AddRange(seenTutorials, seenIds);
    }

    public void addSeen(string id) {
        if (!hasSeen(id)) {
            Debug.LogFormat("Tutorial marked as seen: {0}", id);
            seenTutorials.Add(id);
        }
    }

    public void clearSeen(string id) {
        if (seenTutorials.Contains(id)) {
            Debug.LogFormat("Tutorial marked as unseen: {0}", id);
            // A HashSet holds each id once, so this loop removes at most one entry.
            while (seenTutorials.Contains(id)) {
                seenTutorials.Remove(id);
            }
        }
    }

    public void clearSeen() {
        seenTutorials.Clear();
    }

    public void cleanup() {
        clearSeen();
        // After cleanup, hasSeen reports every id as seen until tutorials are enabled again.
        isEnabled = false;
    }
}


public class TutorialDef {
    /// <summary>
    /// Keyed by lowercased id; a duplicate id in the JSON makes Add throw.
    /// </summary>
    private static Dictionary<string, TutorialDef> all = new Dictionary<string, TutorialDef>();

    public string id;
    public string text;
	public string[] requiredSeenStrings;
    public string ui;
    public bool requiresMainUI;

    public List<TutorialDef> requiredSeen = new List<TutorialDef>();

    public TutorialDef(JSON data) {
        id = data.getString("id", "").ToLower();
        text = data.getString("text", "");
        requiredSeenStrings = data.getStringArray("requiredSeen");
        ui = data.getString("ui", "");
        requiresMainUI = data.getBool("requiresMainUI", false);

        all.Add(id, this);
    }

    public static TutorialDef find(string id) {
        TutorialDef tut = null;
        // The query is lowercased to match stored keys; a miss logs a warning and returns null.
        all.TryGetValue(id.ToLower(), out tut);
        if (tut == null) {
            Debug.LogWarningFormat("Invalid tutorial id specified: {0}", id);
        }
        return tut;
    }

	public static void bindRequiredSeen() {
		foreach (TutorialDef tutDef in all.Values) {
			foreach (string reqId in tutDef.requiredSeenStrings) {
				TutorialDef reqTut = find(reqId);
				if (reqTut != null) {
					tutDef.requiredSeen.Add(reqTut);
				}
			}
		}
	}

    public static List<TutorialDef> getSortedList() {
        List<TutorialDef> list = new List<TutorialDef>(all.Values);
        list.Sort(SortAlpha);
        return list;
    }

    public static int SortAlpha(TutorialDef a, TutorialDef b) {
        return a.id.CompareTo(b.id);
    }
}
