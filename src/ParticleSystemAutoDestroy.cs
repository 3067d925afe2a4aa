/*
 * Destroys its GameObject as soon as the particle system, assigned or found on the same object, is
 * no longer alive.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
	public ParticleSystem ps;

	public void Start ()
	{
		if (ps == null) {
			ps = GetComponent<ParticleSystem>();
		}
	}

	public void  Update()
	{
		if (ps != null && !ps.IsAlive()) {
			Destroy (gameObject);
		}
	}
}
