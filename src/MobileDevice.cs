using UnityEngine;

/// <summary>
/// The device class, read from Screen and SystemInfo. UI widths are in units of a 750 high screen.
/// </summary>
public static class MobileDevice
{
	const float REFERENCE_HEIGHT = 750f;
	const float TABLET_MIN_INCHES = 7f;
	const int LOW_MEMORY_MB = 1024;
	const float WIDESCREEN_ASPECT = 1.59f;
	/// <summary>
	/// The notch inset on each side: 44 points, which is 88 units of a 750 high screen.
	/// </summary>
	const float IPHONE_X_INSET = 88f;

	public static void init()
	{
		Debug.LogFormat("MobileDevice: {0}x{1} at {2} dpi, {3} MB, small={4}, crappy={5}, widescreen={6}",
			Screen.width, Screen.height, Screen.dpi, SystemInfo.systemMemorySize, isSmall, isCrappy, isWidescreen);
	}

	/// <summary>
	/// Width over height (the game runs in landscape).
	/// </summary>
	public static float aspectRatio
	{
		get { return (float)Screen.width / Screen.height; }
	}

	/// <summary>
	/// A phone rather than a tablet: a diagonal under 7 inches, or an unknown dpi.
	/// </summary>
	public static bool isSmall
	{
		get
		{
			if (Screen.dpi <= 0)
			{
				return true;
			}
			float inches = Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / Screen.dpi;
			return inches < TABLET_MIN_INCHES;
		}
	}

	/// <summary>
	/// A low-end device: little memory.
	/// </summary>
	public static bool isCrappy
	{
		get { return SystemInfo.systemMemorySize <= LOW_MEMORY_MB; }
	}

	public static bool isWidescreen
	{
		get { return aspectRatio > WIDESCREEN_ASPECT; }
	}

	/// <summary>
	/// An iPhone with the notch (about 2.17:1).
	/// </summary>
	public static bool isIPhoneX
	{
		get { return SystemInfo.deviceModel != null && SystemInfo.deviceModel.StartsWith("iPhone") && aspectRatio > 2.1f; }
	}

	public static float iPhoneXInset
	{
		get { return isIPhoneX ? IPHONE_X_INSET : 0f; }
	}

	/// <summary>
	/// The whole screen width, notch areas included.
	/// </summary>
	public static float effectiveFullScreenWidth
	{
		get { return REFERENCE_HEIGHT * aspectRatio; }
	}

	/// <summary>
	/// The usable screen width (1334 on a 1334x750 screen).
	/// </summary>
	public static float effectiveScreenWidth
	{
		get { return effectiveFullScreenWidth - 2 * iPhoneXInset; }
	}
}
