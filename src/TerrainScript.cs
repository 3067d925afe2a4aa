/*
 * Holds world and minimap sprite objects; update is an empty overridable hook.
 */
using UnityEngine;

public class TerrainScript : MonoBehaviour
{
    public GameObject worldSprite;
    public GameObject miniMapSprite;

    public virtual void update()
    {
    }
}
