using UnityEngine;

	public class DayNightClock : MonoBehaviour
	{
		public void setClockRotation(int timeOfDay)
		{
			// Offset the angle so that 5am is the start of the dial
			int timeOfDayAdjusted = timeOfDay - Mathf.RoundToInt(5 * 60);
			if (timeOfDayAdjusted < 0)
			{
				timeOfDayAdjusted += 24 * 60;
			}

			// Calculate the percent that has passed since the reset time
			float percentOfDay = (float)(timeOfDayAdjusted) / (float)(24 * 60);

			transform.localEulerAngles = new Vector3(0, 0, percentOfDay * 360f);
		}
	}
