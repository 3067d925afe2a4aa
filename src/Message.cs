/*
 * Shows one message at a time: the slider moves in and a GameTimer of DISPLAYTIME seconds starts.
 * Update slides it back out when the timer expires, and a new show replaces the text and restarts
 * the timer.
 */
using UnityEngine;
using TMPro;

public class Message : MonoBehaviour
{
    const float DISPLAYTIME = 2f;

    static Message instance = null;
    public TextMeshProUGUI label;
    public EdgeSlider edgeSlider;

    GameTimer timer;

    void Awake()
    {
        instance = this;

        label.text = string.Empty;
        edgeSlider.gameObject.SetActive(true);
        edgeSlider.slide(false);
    }

    public static void show(string text)
    {
        instance.showMessage(text);
    }

    void showMessage(string text)
    {
        label.text = text;
        edgeSlider.slide(true);
        timer = new GameTimer(DISPLAYTIME);
    }

    void Update()
    {
        if (timer == null) 
        {
            return;
        }

        if (timer.isExpired)
        {
            timer = null;
            edgeSlider.slide(false);
        }
    }
}
