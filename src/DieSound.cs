using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DieSound : MonoBehaviour
{
    public AudioSource source;

    /// <summary>
    /// detaches from its parent, plays the sound and destroys itself after its clip has finished
    /// </summary>
    public void play()
    {
        // Detaching lets the sound keep playing after the boar object is destroyed.
        this.transform.SetParent(null);
        this.source.Play();
        this.StartCoroutine(this.waitToDestroy());
    }

    IEnumerator waitToDestroy()
    {
        yield return new WaitForSeconds(this.source.clip.length);
        Destroy(this.gameObject);
    }
}
