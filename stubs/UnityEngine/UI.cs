// Stand-in for the engine's uGUI widgets (UnityEngine.UI) and RectTransform: they hold what is set and draw nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public struct ColorBlock
	{
		public Color normalColor;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		/// <summary>
		/// Left as all-zero colours in this stub, unlike Unity, which starts it at
		/// ColorBlock.defaultColorBlock.
		/// </summary>
		public ColorBlock colors;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
