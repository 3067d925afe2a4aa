/*
 * On iPhone X, sets this RectTransform's offsets to zero, zero and the device inset twice.
 */
using UnityEngine;

public class iPhoneXRectTransformViewport : MonoBehaviour {
    void Awake() {
        if (MobileDevice.isIPhoneX) {
            RectTransform rect = transform as RectTransform;
            Common.setOffsets(rect, 0, 0, MobileDevice.iPhoneXInset, MobileDevice.iPhoneXInset);
        }
    }
}
