using UnityEngine;

/// <summary>
/// Holds the small-phone and tablet variants of a UI and shows the one for this device.
/// </summary>
public class DeviceUISwitcher : MonoBehaviour
{
	public SwitchableUI smallDeviceUI;
	public SwitchableUI tabletUI;

	public SwitchableUI current
	{
		get { return MobileDevice.isSmall ? smallDeviceUI : tabletUI; }
	}

	/// <summary>
	/// The other variant is deactivated first, so both fields may name the same object.
	/// </summary>
	public void showCurrent()
	{
		(MobileDevice.isSmall ? tabletUI : smallDeviceUI).gameObject.SetActive(false);
		current.gameObject.SetActive(true);
	}
}
