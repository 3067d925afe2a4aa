// Stand-in for the TextMesh Pro package (TMPro): text components as data holders; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		public string text { get; set; } = "";

		public float alpha
		{
			get { return color.a; }
			set { UnityEngine.Color c = color; c.a = value; color = c; }
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
}
