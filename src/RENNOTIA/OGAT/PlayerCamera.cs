using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// The main camera: follows the local player from above with the settings of the current mode
	/// (the first ones when none is for this mode), or, once the local player is a spectator, the
	/// player chosen to watch. While freeCamActive it is left where it is.
	/// </summary>
	public class PlayerCamera : MonoBehaviour
	{
		public static PlayerCamera instance = null;

		public CamSettings[] settings = new CamSettings[0];
		public bool freeCamActive = false;

		NetPlayer _spectated;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Jumps to the followed player at once instead of moving there; NetPlayer.setSpawnPos calls
		/// it on each spawn of the local player.
		/// </summary>
		public void OnLevelWasLoaded(int nLevel)
		{
			_follow(true);
		}

		public void spectator_selectFirstPlayer()
		{
			_spectated = null;
			foreach (NetPlayer np in NetPlayer.players) {
				if (!np.spectator) {
					_spectated = np;
					break;
				}
			}
			_follow(true);
		}

		void LateUpdate()
		{
			if (freeCamActive) return;
			_follow(false);
		}

		void _follow(bool jump)
		{
			NetPlayer np = NetPlayer.myNetPlayer;
			if (np != null && np.spectator) np = _spectated;
			if (np == null || np.actor == null) return;
			CamSettings cs = _currentSettings();
			if (cs == null) return;

			Quaternion rot = Quaternion.Euler(cs.rotx.val, 0f, 0f);
			Vector3 pos = np.actor.transform.position - rot * Vector3.forward * cs.dist.val;
			transform.rotation = rot;
			transform.position = jump ? pos : Vector3.Lerp(transform.position, pos, Mathf.Clamp01(10f * Time.deltaTime));
		}

		CamSettings _currentSettings()
		{
			string mode = Game.instance.gameMode.config.modeNameShort;
			foreach (CamSettings cs in settings) {
				if (cs.mode == mode) return cs;
			}
			return settings.Length > 0 ? settings[0] : null;
		}
	}
}
