using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// One skin of a PlayerClass: the character model and its icons.
	/// </summary>
	[Serializable]
	public class ClassModel
	{
		public string name = string.Empty;
		public Transform model;
		public Texture tex_icon;
		public Texture tex_icon_big;
		public string requiredAccount = string.Empty;
	}
}
