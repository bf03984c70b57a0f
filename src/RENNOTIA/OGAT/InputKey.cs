namespace RENNOTIA.OGAT
{
	/// <summary>
	/// The game's rebindable actions; each value indexes InputSettings.keys. UP and DOWN (the
	/// Settings screen's names) are the same keys as FORWARD and BACKWARD (the ones movement reads).
	/// </summary>
	public enum InputKey
	{
		NONE = 0,
		FORWARD,
		BACKWARD,
		LEFT,
		RIGHT,
		ACTION,
		RELOAD,
		SCOREBOARD,
		INVENTORY,
		FLASHLIGHT,
		OPENMAP,
		TEAMCHAT,
		ALLCHAT,
		UP = FORWARD,
		DOWN = BACKWARD,
	}
}
