// Stand-in for the Unity engine's UI (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems): components that hold
// what the code sets; nothing is laid out or drawn.
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 offsetMin, offsetMax;
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public class Texture2D : Object
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Takes a PNG's size from its header; refuses other bytes.
		public bool LoadImage(byte[] data) {
			byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
			// Unity's LoadImage also decodes JPG data and fills the pixels. Here JPG bytes give
			// false, and no pixels are ever kept.
			if(data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(sig)) return false;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		/// <summary>
		/// Rect and pivot are ignored here, unlike Unity, which uses them for the sprite's area and
		/// origin.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current = new EventSystem();
		public GameObject currentSelectedGameObject;
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent
		{
			Action calls;
			public void AddListener(Action call) { calls += call; }
			public void Invoke() { calls?.Invoke(); }
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public void Select() { EventSystems.EventSystem.current.currentSelectedGameObject = gameObject; }
	}
}
