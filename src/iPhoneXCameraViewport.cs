/*
 * On iPhone X, narrows this object's camera viewport so an inset is left free on both sides.
 */
using UnityEngine;

//Only valid on cameras set to screenspace overlay
public class iPhoneXCameraViewport : MonoBehaviour {
    void Awake() {
        if (MobileDevice.isIPhoneX) {
            Camera camera = GetComponent<Camera>();
            if (camera != null) {
                // For example, inset 50 over width 1000 gives 0.05, so the viewport starts at x
                // 0.05 with width 0.9.
                float offsetPercent = MobileDevice.iPhoneXInset / MobileDevice.effectiveFullScreenWidth;

                Rect viewport = camera.rect;
                viewport.x = offsetPercent;
                viewport.width = 1 - (offsetPercent * 2);
                camera.rect = viewport;
            }
        }
    }
}
