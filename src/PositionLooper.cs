/*
 * Each frame, moves the object in local space back and forth between two 2D positions, with both
 * axes pulsing at the same speed and offset so they stay in step.
 */
using UnityEngine;

public class PositionLooper : MonoBehaviour
{
	public Vector2 position1;
	public Vector2 position2;
	public float speed = 10;
	public float offset;

	private Vector2 pos = Vector2.zero;

	private void Update ()
	{
		pos.x = Common.pulsateBetween (position1.x, position2.x, speed, offset);
		pos.y = Common.pulsateBetween (position1.y, position2.y, speed, offset);
		Common.set2DPos (transform, pos, Space.Self);
	}
}
