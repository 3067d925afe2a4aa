// Stand-in for the Unity engine (UnityEngine assets: TextAsset, Sprite, Texture, Texture2D,
// RenderTexture, Material, AudioClip): blank placeholders holding plain data; nothing is drawn or played.
namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

		public static RenderTexture active { get; set; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}

	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { renderQueue = source.renderQueue; }

		public int renderQueue { get; set; } = 2000;
	}

	public class AudioClip : Object
	{
		/// <summary>Seconds; a blank placeholder clip is 0 long unless set.</summary>
		public float length { get; set; }
	}
}
