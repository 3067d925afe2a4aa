using UnityEngine;

/// <summary>
/// Sprite-frame animation. The frames are sprite names looked up in spriteIndexer, so swapping the
/// indexer reskins the animation. Stopping returns to the first frame.
/// </summary>
public class FlipBook : MonoBehaviour
{
	public SpriteIndexer spriteIndexer;
	public string[] frames = new string[0];
	public string specialFrame;

	private int currentFrame;
	private bool isAnimating;
	private float secondsPerFrame;
	private float elapsed;

	public int animationFrameCount
	{
		get { return frames.Length; }
	}

	/// <summary>
	/// Null when there is no indexer or it has no sprite of the current frame's name.
	/// </summary>
	public Sprite currentFrameSprite
	{
		get
		{
			if (spriteIndexer == null || frames.Length == 0)
			{
				return null;
			}
			return spriteIndexer.getSprite(frames[currentFrame]);
		}
	}

	public void startAnimation(float secondsPerFrame)
	{
		this.secondsPerFrame = secondsPerFrame;
		isAnimating = true;
	}

	public void stopAnimation()
	{
		isAnimating = false;
		elapsed = 0;
		currentFrame = 0;
	}

	public void setCurrentFrame(int frame)
	{
		currentFrame = frame;
	}

	void Update()
	{
		if (!isAnimating || frames.Length == 0)
		{
			return;
		}
		elapsed += Time.deltaTime;
		while (elapsed >= secondsPerFrame)
		{
			elapsed -= secondsPerFrame;
			currentFrame = (currentFrame + 1) % frames.Length;
		}
	}
}
