/*
 * Each frame, scales the object in 2D with a value that pulses between minScale and maxScale at
 * the given speed and offset.
 */
using UnityEngine;

public class ThrobLooper : MonoBehaviour
{
    public float minScale = 1f;
    public float maxScale = 1.1f;
    public float speed = 10;
    public float offset;
	
	void Update ()
	{
		Common.set2DScale (transform, Common.pulsateBetween(minScale, maxScale, speed, offset));
	}
}
