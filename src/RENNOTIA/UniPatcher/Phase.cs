namespace RENNOTIA.UniPatcher
{
	/// <summary>
	/// Where an Updater run is. It starts IDLE and ends in DONE or ERROR.
	/// </summary>
	public enum Phase
	{
		IDLE,
		ERROR,
		DONE,
	}
}
