using UnityEngine;

	public class DayNightClock : MonoBehaviour
	{
		public void setClockRotation(int timeOfDay)
		{
			// Offset the angle so that 5am is the start of the dial
			int timeOfDayAdjusted = timeOfDay - 5 * 60;
			// Times before 5am go negative and wrap by one full day. So 5am maps to 0 degrees and
			// the dial turns once per day.
			if (timeOfDayAdjusted < 0)
			{
				timeOfDayAdjusted += InGame.TIME_UNITS_PER_DAY;
			}

			// Calculate the percent that has passed since the reset time
			float percentOfDay = (float)(timeOfDayAdjusted) / InGame.TIME_UNITS_PER_DAY;

			transform.localEulerAngles = new Vector3(0, 0, percentOfDay * 360f);
		}
	}
