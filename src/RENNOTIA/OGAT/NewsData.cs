/*
 * Serializable container for news textures, texts and URLs; its string fields start empty rather
 * than null.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	[Serializable]
	public class NewsData
	{
		public Texture2D newsHilightImg;
		public Texture2D imgNewsLeft;
		public Texture2D imgNewsCenter;

		public string newsText = string.Empty;
		public string newsHilightTitle = string.Empty;
		public string newsHilightText = string.Empty;
		public string newsHilightImgURL = string.Empty;
		public string newsHilightURL = string.Empty;
		public string URLLeft = string.Empty;
	}
}
