/*
 * Base for screens that show and hide by switching their GameObject's active state.
 */
using UnityEngine;

public abstract class GameMode : MonoBehaviour {
    public virtual void show() {
        gameObject.SetActive(true);
    }

    public virtual void hide() {
        gameObject.SetActive(false);
    }

    public bool isShowing {
        get { return gameObject.activeSelf; }
    }
}
