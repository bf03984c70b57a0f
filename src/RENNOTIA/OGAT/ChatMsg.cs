/*
 * Serializable chat records: users sort by uid through CompareTo, and each message becomes
 * rich-text GUIContent, orange for system messages, otherwise the username followed by grey text,
 * with a "cu:"-prefixed tooltip naming the sender.
 */
using UnityEngine;
using System;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
	[Serializable]
	class ChatUser : IComparable
	{
		public string uid = string.Empty;
		
		public enum State { OFFLINE, ONLINE, INGAME };
		public State state;

		
		public bool confirmed;
		
		public int CompareTo( System.Object obj )
		{
			// The cast throws if obj is not a ChatUser.
			ChatUser cu = (ChatUser)obj;
			
			return uid.CompareTo( cu.uid );
		}
	}
	
	[Serializable]
	class ChatMsg
	{
		public UnityEngine.GUIContent gc;
		
		public ChatMsg( string username, string message )
		{
			if( username == "system" )
			{
				// System messages show no username and carry an empty tooltip.
				gc = new UnityEngine.GUIContent( string.Format("<color={0}>{1}</color>", "#d57801", message ) , string.Empty );
				return;
			}
			gc = new UnityEngine.GUIContent( string.Format( "{0}<color=#969696> :  {1}</color>", username, Utils.getUncoloredString(message) ), "cu:" + username );
		}
	}
}
