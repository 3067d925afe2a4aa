/*
 * Water terrain visual. Starts its flip-book on a random frame, then copies the current frame to
 * the ripple sprite on each update.
 */
using UnityEngine;

public class WaterScript : TerrainScript
{
    public FlipBook flipBook;
    public SpriteRenderer rippleSpriteRenderer;

    void Start()
    {
        flipBook.setCurrentFrame(UnityEngine.Random.Range(0, flipBook.animationFrameCount));
        flipBook.startAnimation(0.07f);
    }

    public override void update()
    {
        rippleSpriteRenderer.sprite = flipBook.currentFrameSprite;
    }
}
