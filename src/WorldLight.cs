/*
 * Each frame, places a light under the shared lights parent at the tile coordinate of a tracked
 * transform.
 */
using UnityEngine;

public class WorldLight : MonoBehaviour
{
    public bool isPlayerCharacter;
    public Transform worldPositionTransform;

    public SpriteRenderer sprite;

    void Awake()
    {
        transform.SetParent(InGame.instance.lightsParent);
    }

    void Update()
    {
        Vector2 localPos;

        if (isPlayerCharacter)
        {
            // For the player character, the tracked transform's local position is negated before
            // conversion.
            localPos = Tile.tileFromCoordExact(worldPositionTransform.localPosition * -1);
        }
        else
        {
            localPos = Tile.tileFromCoordExact(Common.localPositionToParent(worldPositionTransform, InGame.instance.scrollingParent));
        }

        transform.localPosition = new Vector3(localPos.x, localPos.y);
    }
}
