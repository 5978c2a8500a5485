// Stand-in for Unity's UI components: an Image with a colour and a Text with its string; nothing is drawn.
namespace UnityEngine.UI {
	public class Image : Component {
		public Color color = new Color(1f, 1f, 1f, 1f);
	}

	public class Text : Component {
		public string text = "";

		public RectTransform rectTransform {
			get { return (RectTransform)transform; }
		}
	}
}
