using System.Globalization;
using UnityEngine;

/// <summary>
/// Compares versions by collapsing each one into a single float, which is also hashed. The
/// original text is kept for ToString.
/// </summary>
public class VersionNumber
{
	private float version;
	private string originalString = string.Empty;

	public VersionNumber ()
	{
	}


	/// <summary>
	/// Convert versions in this format to floats for comparison. 
	/// e.g. "3.2.4" becomes a float with the value 3.24
	///      "2" becomes a float with the value 2.0
	///      "3.10.5" becomes a float with the value 3.105
	/// Only handles version numbers where each component is one digit. Can't
	/// handle decimals in a component.
	/// Input can be the result of a call to Application.version.
	/// </summary>
	public VersionNumber (string versionString)
	{
		originalString = versionString;

		int majorVersion = 0;
		// Everything after the major part is joined as decimals: "1.2.3" becomes "1.23", which is
		// 1.23. A non-numeric major part counts as 0.
		string[] pieces = versionString.Split('.');
		if (pieces.Length > 0) {
			int.TryParse(pieces[0], out majorVersion);
		}
		versionString = majorVersion.ToString();
		if (pieces.Length > 1) {
			versionString += ".";
			for (int i=1; i<pieces.Length; i++) {
				versionString += pieces[i];
			}
		}

		// An unparsable string leaves version at 0.
		float.TryParse (versionString, NumberStyles.Float, CultureInfo.InvariantCulture, out version);
	}

	public static VersionNumber getOSVersion ()
	{
		// IMPORTANT! the input to this method is the result of a call to SystemInfo.operatingSystem
		int startIndex = SystemInfo.operatingSystem.LastIndexOf(' ');
		// Takes the last space-separated word. On Android it then takes the text after the last
		// hyphen.
		string versionString = SystemInfo.operatingSystem.Substring(startIndex + 1);
		if (Application.platform == RuntimePlatform.Android) {
			int hyphenIndex = versionString.LastIndexOf('-');
			versionString = versionString.Substring(hyphenIndex + 1);
		}
		return new VersionNumber(versionString);
	}

	public override string ToString ()
	{
		return originalString;
	}

	public static bool operator == (VersionNumber a, VersionNumber b)
	{
		if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null)) {
			return true;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return false;
		}

		// Approximate float match, so versions that collapse to the same number are equal.
		return Mathf.Approximately(a.version, b.version);
	}

	public static bool operator != (VersionNumber a, VersionNumber b)
	{
		if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null)) {
			return false;
		}
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return true;
		}

		return !Mathf.Approximately(a.version, b.version);
	}

	public static bool operator < (VersionNumber a, VersionNumber b)
	{
		// A null operand is neither less nor greater, so >= and <= with exactly one null are
		// false.
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return false;
		}
		// Checking equality first stops near-equal floats from being ordered.
		if (a == b) {
			return false;
		}
		return (a.version < b.version);
	}

	public static bool operator > (VersionNumber a, VersionNumber b)
	{
		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
			return false;
		}
		if (a == b) {
			return false;
		}
		// Greater means neither equal nor less.
		return !(a < b);
	}

	public static bool operator >= (VersionNumber a, VersionNumber b)
	{
		return (a > b || a == b);
	}

	public static bool operator <= (VersionNumber a, VersionNumber b)
	{
		return (a < b || a == b);
	}

	public override bool Equals (object obj)
	{
		// A non-null object that is not a VersionNumber throws InvalidCastException.
		return this == (VersionNumber)obj;
	}

	public override int GetHashCode ()
	{
		return version.GetHashCode();
	}
}
