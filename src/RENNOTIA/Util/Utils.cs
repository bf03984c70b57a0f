using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RENNOTIA.Util
{
	public static class Utils
	{
		/// <summary>
		/// 3 to 28 characters, each an ASCII letter, a digit, a space, '_', '-' or '.'.
		/// </summary>
		public static bool isUsernameValid(string username)
		{
			if (username == null || username.Length < 3 || username.Length > 28)
				return false;
			foreach (char c in username)
			{
				bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '_' || c == '-' || c == '.';
				if (!ok)
					return false;
			}
			return true;
		}

		public static void OpenURL(string url)
		{
			Application.OpenURL(url);
		}

		/// <summary>
		/// The text with its &lt;color=...&gt; and &lt;/color&gt; tags removed (for the black shadow copy).
		/// </summary>
		public static string getUncoloredString(this string s)
		{
			return Regex.Replace(s, "<color=[^>]*>|</color>", string.Empty);
		}

		/// <summary>
		/// Lower-case hex SHA-1 of the UTF-8 bytes.
		/// </summary>
		public static string CreateSha1Hash(string s)
		{
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(s)));
		}

		/// <summary>
		/// Folder for the player's own files (custom maps go under "maps"): the game data folder.
		/// </summary>
		public static string getSavegameDir()
		{
			return Application.dataPath;
		}

		/// <summary>
		/// v clamped to min..max in 255 steps; byte2float gives it back within half a step.
		/// </summary>
		public static byte float2byte(float v, float min, float max)
		{
			float n = Mathf.Clamp01((v - min) / (max - min));
			return (byte)Mathf.RoundToInt(n * 255f);
		}

		public static float byte2float(byte b, float min, float max)
		{
			return min + b / 255f * (max - min);
		}

		/// <summary>
		/// Two values over min..max, four bits each (a in the low half, b in the high half). Each
		/// uses levels 0..14 so the middle of the range (7) comes back exact, e.g. a zero axis of
		/// -1..1.
		/// </summary>
		public static byte floatCouple2byte(float a, float b, float min, float max)
		{
			return (byte)(_float2nibble(a, min, max) | (_float2nibble(b, min, max) << 4));
		}

		public static void byte2floatCouple(byte v, float min, float max, out float a, out float b)
		{
			a = min + (v & 0x0F) / 14f * (max - min);
			b = min + (v >> 4) / 14f * (max - min);
		}

		static int _float2nibble(float v, float min, float max)
		{
			return Mathf.RoundToInt(Mathf.Clamp01((v - min) / (max - min)) * 14f);
		}

		/// <summary>
		/// A coordinate in -mapSize..mapSize (clamped) as a short over -32767..32767;
		/// decodePlayerPos gives it back within mapSize/65534.
		/// </summary>
		public static short encodePlayerPos(float v, float mapSize)
		{
			float n = Mathf.Clamp(v / mapSize, -1f, 1f);
			return (short)Mathf.RoundToInt(n * 32767f);
		}

		public static float decodePlayerPos(short s, float mapSize)
		{
			return s / 32767f * mapSize;
		}

		public static void setBit(ref char c, int bit, bool on)
		{
			if (on)
				c = (char)(c | (1 << bit));
			else
				c = (char)(c & ~(1 << bit));
		}

		public static bool isBitSet(char c, int bit)
		{
			return (c & (1 << bit)) != 0;
		}

		/// <summary>
		/// b1 in the lowest byte, b4 in the highest.
		/// </summary>
		public static int packBytes(byte b1, byte b2, byte b3, byte b4)
		{
			return b1 | (b2 << 8) | (b3 << 16) | (b4 << 24);
		}

		public static void unpackBytes(uint v, out byte b1, out byte b2, out byte b3, out byte b4)
		{
			b1 = (byte)(v & 0xFF);
			b2 = (byte)((v >> 8) & 0xFF);
			b3 = (byte)((v >> 16) & 0xFF);
			b4 = (byte)((v >> 24) & 0xFF);
		}

		/// <summary>
		/// Yaw in degrees (0..360) that turns +Z toward dir on the ground plane, as Quaternion.Euler(0, yaw, 0).
		/// </summary>
		public static float computeActorHeading(Vector3 dir)
		{
			float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
			if (yaw < 0)
				yaw += 360f;
			return yaw;
		}

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates) with the engine's random generator.
		/// </summary>
		public static void Shuffle<T>(this List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}
	}
}
