/*
 * Static pointer helpers. position is the first touch, or the mouse when there are no touches.
 * update must be called every frame from elsewhere; it records lastPosition only while touching,
 * and outside production or in customer service it opens the dev panel on a three-finger touch.
 */
using UnityEngine;

public class TouchInput : MonoBehaviour
{
  public static Vector2 lastPosition { get; private set; }

  public static void update()
  {
    if (isTouching) {
      lastPosition = position;
    }
    if (!GameEnv.isProd || Game.isCustomerService) {
      if (Input.touchCount == 3) {
        Game.instance.devPanel.show();
      }
    }
  }

  public static Vector2 position {
    get {
      if (Input.touchCount == 0) {
        return Input.mousePosition;
      }
      return Input.touches[0].position;
    }
  }

  public static bool isTouching {
    get {
      return Input.touchCount > 0;
    }
  }
}
