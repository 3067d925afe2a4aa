/*
 * Rotates the object each frame by eulerAngles per second, scaled by speed.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public Vector3 eulerAngles;
	public float speed = 1;

	private void Update()
	{
		transform.Rotate (eulerAngles * (Time.deltaTime * speed));
	}
}
