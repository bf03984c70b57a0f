using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// An item lying on the ground (layer "ObjInfo"): what it is and how many bullets it holds.
	/// Pointing at it shows its name under the pointer; a right click in the sandbox modes keeps
	/// that text in a panel until it is closed.
	/// </summary>
	public class ObjectInfo : MonoBehaviour
	{
		public PlayerWeapon weaponType;
		public MagazineType magazineType;
		public int numBullets;

		float _hoverTime = -1f;
		bool _actionsShown;
		Rect _actionsRect;

		/// <summary>
		/// Called every frame the pointer is over the object; the text is drawn in that frame only.
		/// </summary>
		public void showTxt()
		{
			_hoverTime = Time.time;
		}

		public void showActions()
		{
			_actionsShown = true;
			_actionsRect = new Rect(Input.mousePosition.x + 10, Screen.height - Input.mousePosition.y, 160, 90);
		}

		string _infoText()
		{
			if (weaponType != null) return string.Format("{0} ({1})", weaponType.name_en, numBullets);
			if (magazineType != null) return string.Format("{0} ({1})", magazineType.name_en, numBullets);
			return name;
		}

		void OnGUI()
		{
			if (_hoverTime != Time.time && !_actionsShown) return;
			GUI.skin = Game.instance.guiSkin;

			if (_hoverTime == Time.time) {
				Rect r = new Rect(Input.mousePosition.x + 15, Screen.height - Input.mousePosition.y + 15, 200, 25);
				GUI.Label(r, _infoText(), "tooltip");
			}

			if (_actionsShown) {
				GUILayout.BeginArea(_actionsRect);
				GUILayout.Label(_infoText(), "Paragraph");
				if (GUILayout.Button("Cancel", "button_small_font")) {
					_actionsShown = false;
				}
				GUILayout.EndArea();
			}
		}
	}
}
