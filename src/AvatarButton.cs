/*
 * Shows an avatar type's portrait and lock icon, then widens the button to keep the sprite's
 * aspect ratio. A click plays a sound and passes the type to the avatar screen.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

public class AvatarButton : MonoBehaviour
{
    public Image portraitImage;
    public GameObject lockIcon;
    public GameObject glow;
    public Button button;
    [System.NonSerialized]
    public AvatarType type;

    public void setProductInfo()
    {
        portraitImage.sprite = type.portrait;
        lockIcon.SetActive(type.isLocked);
        // Runs on Game.instance rather than on this component.
        Game.instance.StartCoroutine(setSize());
    }

    private IEnumerator setSize()
    {
        yield return null;
        var rectTrans = transform as RectTransform;
        // Keeps the current height and scales the width by the sprite's aspect. For a 150x100
        // texture rect at height 200, this gives 200 / 100 * 150 = 300.
        var width = rectTrans.sizeDelta.y / portraitImage.sprite.textureRect.height * portraitImage.sprite.textureRect.width;
        Common.setWidth(rectTrans, width);
    }

    public void buttonClicked()
    {
        Sound.play("Button");
        Game.instance.avatarScreen.avatarClicked(type);
    }
}
