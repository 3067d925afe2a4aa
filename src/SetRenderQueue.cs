using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	public int renderQueue = 3000;
	
	// components to set render queue on
	private Material mat;

	private void Start ()
	{
		// set up Meshes or Sprites (Renderers)
		var renderer = GetComponent<Renderer>();
		if (renderer == null && GetComponent<ParticleSystem>() != null) {
			renderer = GetComponent<ParticleSystem>().GetComponent<Renderer>();
		}
		if (renderer != null) {
			// Works on a copy so only this renderer changes draw order. The copy is destroyed in
			// OnDestroy.
			mat = new Material(renderer.sharedMaterial);
			mat.renderQueue = renderQueue;
			renderer.material = mat;
		}
	}

	private void OnDestroy ()
	{
		if (mat != null) {
			Destroy(mat);
		}
	}
}
