using UnityEngine;
using UnityEngine.UI;

namespace CalrenorUtils
{
	/// <summary>
	/// The mark shown at a checked note on the score page: clear until the note is judged, then
	/// green when it was played right, red when not.
	/// </summary>
	public class NoteMark : MonoBehaviour
	{
		public Image image;
		public Color normalColor = new Color(0f, 0f, 0f, 0f);
		public Color rightColor = Color.green;
		public Color wrongColor = Color.red;

		public void SetNormalColor()
		{
			image.color = normalColor;
		}

		public void SetRightColor()
		{
			image.color = rightColor;
		}

		public void SetWrongColor()
		{
			image.color = wrongColor;
		}
	}
}
