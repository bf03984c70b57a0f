/*
 * Draws a vertical five-slot weapon bar at the right of the view and lets the local player switch
 * weapons with the scroll wheel or keys 1 to 5. While build tools are held, the wheel rotates the
 * selected map tile instead. Each switch is applied locally, sent to the server as "_wpnCh" and
 * confirmed with a click. Invalid actions play an error sound. The alpha field is a shared fade
 * timer: each switch sets it to 7, and FixedUpdate lowers it so the bar stays opaque for a while,
 * then fades out and stops drawing.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class EquipPanel : MonoBehaviour
	{
		private const float maxAlpha = 7f;

		public float alpha = 5f;

		private void Start()
		{
			this.alpha = 7f;
		}

		private void FixedUpdate()
		{
			// Loses 0.1 per fixed step: from 7 it takes 60 steps to reach 1, where fading begins,
			// and 10 more to reach 0, where OnGUI draws nothing.
			this.alpha = Mathf.Max(0f, this.alpha - 0.1f);
		}

		private void LateUpdate()
		{
			// Input is ignored on a dedicated server, without a local player, with hp at or below
			// 1, for spectators, while a GUI control holds the mouse, or while class selection,
			// inventory or free cam is open.
			if (Config.dedicated_server_active)
			{
				return;
			}
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			if (myNetPlayer == null)
			{
				return;
			}
			if (myNetPlayer.hp <= 1f)
			{
				return;
			}
			if (myNetPlayer.spectator)
			{
				return;
			}
			if (GUIUtility.hotControl != 0)
			{
				return;
			}
			if (Game.instance.state_inGame.classSelection.enabled)
			{
				return;
			}
			if (InventoryUI.instance.showInventory)
			{
				return;
			}
			if (PlayerCamera.instance.freeCamActive)
			{
				return;
			}
			// With no weapon or settings, the player counts as holding a knife, so the wheel
			// switches weapons rather than rotating tiles.
			PlayerWeapon.WeaponType weaponType = PlayerWeapon.WeaponType.KNIFE;
			if (myNetPlayer.weapon != null && myNetPlayer.weapon.settings != null)
			{
				weaponType = myNetPlayer.weapon.settings.weaponType;
			}
			float axis = Input.GetAxis("Mouse ScrollWheel");
			// Scrolling up selects a lower slot index, and scrolling down a higher one.
			if (axis > 0f)
			{
				if (weaponType == PlayerWeapon.WeaponType.BUILDTOOLS)
				{
					// Holding build tools assumes the game mode is Mode_MAP. Rotation steps by the
					// tile's minAngle, so 270 plus 90 wraps to 0.
					Mode_MAP mode_MAP = (Mode_MAP)Game.instance.gameMode;
					mode_MAP.selectedTileRoty = (mode_MAP.selectedTileRoty + mode_MAP.selectedTile.GetComponent<TileProperties>().minAngle) % 360;
				}
				else
				{
					this._selectPrevWeapon();
				}
			}
			else if (axis < 0f)
			{
				if (weaponType == PlayerWeapon.WeaponType.BUILDTOOLS)
				{
					Mode_MAP mode_MAP2 = (Mode_MAP)Game.instance.gameMode;
					// Adding 360 before subtracting keeps the result non-negative: 0 with a
					// minAngle of 90 gives 270.
					mode_MAP2.selectedTileRoty = (mode_MAP2.selectedTileRoty + 360 - mode_MAP2.selectedTile.GetComponent<TileProperties>().minAngle) % 360;
				}
				else
				{
					this._selectNextWeapon();
				}
			}
			// Number keys are read after the wheel and sit behind the same guards.
			this._handleWeaponChange();
		}

		private void OnGUI()
		{
			if (this.alpha <= 0f)
			{
				return;
			}
			GUI.skin = Game.instance.guiSkin;
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			if (myNetPlayer == null)
			{
				return;
			}
			if (myNetPlayer.hp <= 1f)
			{
				return;
			}
			if (myNetPlayer.spectator)
			{
				return;
			}
			if (Game.instance.state_inGame.classSelection.enabled)
			{
				return;
			}
			int num = 5;
			// Five 64-pixel slots spaced 68 apart, plus a 10-pixel gap after the first two, give a
			// height of 330.
			Rect position = new Rect(0f, 0f, 64f, (float)(64 * num + 10));
			// The bar sits 4 pixels inside the right edge of the main camera's viewport width and
			// is centred vertically.
			position.x = (float)Screen.width * Camera.main.rect.width - position.width - 4f;
			position.y = ((float)Screen.height - position.height) / 2f;
			for (int i = 0; i < num; i++)
			{
				Rect position2 = position;
				position2.height = 64f;
				position2.width = 64f;
				position2.y += (float)(i * 68);
				if (i > 1)
				{
					position2.y += 10f;
				}
				// Opacity stays full while alpha is above 1 and follows alpha down below that.
				Color color = new Color(1f, 1f, 1f, Mathf.Min(this.alpha, 1f) * 0.8f);
				GUI.color = color;
				if (i == myNetPlayer.weaponIndex)
				{
					GUI.Label(position2, string.Empty, "InvItem on");
				}
				else
				{
					GUI.Label(position2, string.Empty, "InvItem off");
				}
				Weapon weaponByIndex = myNetPlayer.getWeaponByIndex(i);
				if (weaponByIndex == null || weaponByIndex.settings == null)
				{
					continue;
				}
				// Icons are inset 2 pixels inside the slot. The selected icon is tinted orange,
				// and the rest are grey.
				position2.x += 2f;
				position2.y += 2f;
				position2.height = 60f;
				position2.width = 60f;
				if (i == myNetPlayer.weaponIndex)
				{
					GUI.color = new Color32(198, 112, 1, (byte)(255f * Mathf.Min(this.alpha, 1f)));
					GUI.DrawTexture(position2, weaponByIndex.settings.icon_inGame, ScaleMode.StretchToFill, true);
				}
				else
				{
					color = new Color(0.4f, 0.4f, 0.4f, Mathf.Min(this.alpha, 1f));
					GUI.color = color;
					GUI.DrawTexture(position2, weaponByIndex.settings.icon_inGame, ScaleMode.StretchToFill, true);
				}
			}
			// Resets the tint so later GUI drawing is not coloured.
			GUI.color = Color.white;
		}

		private void _selectNextWeapon()
		{
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			if (myNetPlayer.isReloading())
			{
				AudioManager.playInvalidAction();
				return;
			}
			// Reloading blocks switching with the error sound. Otherwise the bar is shown again,
			// even if no weapon is then found.
			this.alpha = 7f;
			int i = myNetPlayer.weaponIndex;
			// Scans upward to slot 4 and takes the first filled slot. If every slot is empty, only
			// the error sound plays.
			while (i < 4)
			{
				i++;
				if (myNetPlayer.getWeaponByIndex(i) != null)
				{
					myNetPlayer.setCurrentWeaponIndex(i);
					Server.sendGameMsgToServer(myNetPlayer, "_wpnCh", i.ToString(), string.Empty, string.Empty);
					AudioManager.playClick();
					return;
				}
			}
			AudioManager.playInvalidAction();
		}

		private void _selectPrevWeapon()
		{
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			if (myNetPlayer.isReloading())
			{
				AudioManager.playInvalidAction();
				return;
			}
			this.alpha = 7f;
			int num = myNetPlayer.weaponIndex;
			// Mirrors _selectNextWeapon, scanning downward to slot 0.
			while (num > 0)
			{
				num--;
				if (myNetPlayer.getWeaponByIndex(num) != null)
				{
					myNetPlayer.setCurrentWeaponIndex(num);
					Server.sendGameMsgToServer(myNetPlayer, "_wpnCh", num.ToString(), string.Empty, string.Empty);
					AudioManager.playClick();
					return;
				}
			}
			AudioManager.playInvalidAction();
		}

		private void _handleWeaponChange()
		{
			int num = -1;
			// If several keys go down in one frame, the highest slot wins.
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				num = 0;
			}
			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				num = 1;
			}
			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				num = 2;
			}
			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				num = 3;
			}
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				num = 4;
			}
			if (num != -1)
			{
				if (NetPlayer.myNetPlayer.isReloading())
				{
					AudioManager.playInvalidAction();
					return;
				}
				this.alpha = 7f;
				int num2 = 5;
				if (num < num2)
				{
					// Unlike scrolling, the slot is not checked for a weapon here. An exception
					// while setting it plays the error sound and skips the server message.
					try
					{
						NetPlayer.myNetPlayer.setCurrentWeaponIndex(num);
						Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_wpnCh", num.ToString(), string.Empty, string.Empty);
						AudioManager.playClick();
						return;
					}
					catch (Exception)
					{
						AudioManager.playInvalidAction();
						return;
					}
				}
				Debug.Log("Weapon index out of bounds");
			}
		}
	}
}
