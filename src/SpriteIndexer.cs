/*
 * Maps sprite names to the sprites listed in this asset, through a dictionary built on first
 * lookup during play.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName="Selmerix/Sprite Indexer")]
public class SpriteIndexer : ScriptableObject
{
    public List<Sprite> sprites;

    /// <summary>
    /// Not serialized, so the dictionary is rebuilt in each play session.
    /// </summary>
    [System.NonSerialized] private Dictionary<string, Sprite> dict;

    private void initialize()
    {
        if (!Application.isPlaying || dict != null)
        {
            return;
        }
        // Application.isPlaying == false in constructor, so need fancy footwork here

        dict = new Dictionary<string, Sprite>();
        foreach (Sprite sprite in sprites)
        {
            // When two sprites share a name, the later one in the list wins.
            dict[sprite.name] = sprite;
        }
    }
    public Sprite getSprite(string spriteName)
    {
        initialize();

        Sprite sprite = null;
        // Returns null for names that are not indexed.
        dict.TryGetValue(spriteName, out sprite);

        return sprite;
    }
}
