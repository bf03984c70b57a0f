/*
 * Serializable record pairing an image texture with an accountRequired string.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	[Serializable]
	public class Avatar
	{
		public Texture2D img;
		public string accountRequired;
	}
}
