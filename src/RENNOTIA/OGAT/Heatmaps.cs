/*
 * Builds team-colored movement and death heatmaps in textures that map the level's x and z extent
 * onto pixels. Each fixed step dims a sliding run of pixels through a shared fadeX and fadeY
 * cursor. It then brightens the spot under each non-spectator moving fast enough, with a
 * quarter-strength tint on the four diagonal neighbors. addDeath marks deaths the same way, and
 * OnGUI draws the selected map at double size in the top-right corner.
 */
using UnityEngine;
using System;

namespace RENNOTIA.OGAT {
	public class Heatmaps : MonoBehaviour {
		
		public Texture2D movementMap;
		public Texture2D deathMap;
			
		enum ShowMode {NONE, MOVEMENT, DEATHS}
		ShowMode showMode = ShowMode.NONE;
		
		public int fadeX;
		public int fadeY;
		
		string heatmapsDir {
			get {
				// The folder sits under the user's Personal folder, with backslashes turned into
				// forward slashes. The file names add the level name and the game mode's short
				// name.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				path += "/OGAT/heatmaps";
				
				path = path.Replace('\\', '/');
				return path;
			}
		}
		
		string movFilename {
			get {
				return string.Format("{0}/{1}_{2}_movement.png", heatmapsDir, Application.loadedLevelName, Game.instance.gameMode.config.modeNameShort);
			}
		}
		string deathsFilename {
			get {
				return string.Format("{0}/{1}_{2}_deaths.png", heatmapsDir, Application.loadedLevelName, Game.instance.gameMode.config.modeNameShort);
			}
		}
		
		
		void OnEnable() {
			// Turns the component off right after it is enabled, so Unity stops calling
			// FixedUpdate and OnGUI on it. addDeath still works when called directly.
			enabled = false;
		}
		
		void OnDisable() {
			if(movementMap == null) return;
		}
		
		void FixedUpdate() {
			if(movementMap == null || deathMap == null) return;
			
			// Both fade passes advance the same cursor, 64 movement pixels and then 4 death pixels
			// per step, wrapping row by row. Each pixel loses 0.01 per color channel.
			for(int i=0; i<64; i++) {
				
				fadeX++;
				if(fadeX >= movementMap.width) {
					fadeX = 0;
					fadeY++;
					if(fadeY >= movementMap.height) {
						fadeY = 0;
					}
				}
				
				Color c = movementMap.GetPixel(fadeX, fadeY);
				c.r -= 0.01f;
				c.g -= 0.01f;
				c.b -= 0.01f;
				movementMap.SetPixel(fadeX, fadeY, c);
			}

			
			for(int i=0; i<4; i++) {
				
				fadeX++;
				if(fadeX >= deathMap.width) {
					fadeX = 0;
					fadeY++;
					if(fadeY >= deathMap.height) {
						fadeY = 0;
					}
				}
				
				Color c = deathMap.GetPixel(fadeX, fadeY);
				c.r -= 0.01f;
				c.g -= 0.01f;
				c.b -= 0.01f;
				deathMap.SetPixel(fadeX, fadeY, c);
			}

			
			
			foreach(NetPlayer player in NetPlayer.players) {
				
				if(player.spectator) continue;
				
				// Only players with realVel of 2.5 or more leave marks.
				if(player.realVel < 2.5) continue;
				
				// Shifts world x and z from -mapSize..mapSize to 0..2*mapSize, then scales to
				// pixels. With mapSize 100 and a 256-wide texture, x = 0 becomes 100 × 1.28 = 128,
				// the center column.
				float x = player.actor.transform.position.x + Config.mapSize;
				float y = player.actor.transform.position.z + Config.mapSize;
				
				x *= movementMap.width/(Config.mapSize*2f);
				y *= movementMap.height/(Config.mapSize*2f);
				
				Color c = new Color(0,0,0);
				// Team 0 adds blue with some green, and other teams add red with some green.
				if(player.team == 0) {
					c.g += 0.005f;
					c.b += 0.01f;
				} else {
					c.r += 0.01f;
					c.g += 0.005f;
				}
				pixelAdd(movementMap, (int)x, (int)y, c);
				
				c.r *= 0.25f;
				c.g *= 0.25f;
				c.b *= 0.25f;
				pixelAdd(movementMap, (int)x-1, (int)y-1, c);
				pixelAdd(movementMap, (int)x-1, (int)y+1, c);
				pixelAdd(movementMap, (int)x+1, (int)y-1, c);
				pixelAdd(movementMap, (int)x+1, (int)y+1, c);
			}
			
			movementMap.Apply();
		}
		
		/// <summary>
		/// Adds all four channels, alpha included, onto the pixel read back from the texture.
		/// </summary>
		void pixelAdd(Texture2D tex, int x, int y, Color addCol) {
			
			Color c = tex.GetPixel(x,y);
			c.r += addCol.r;
			c.g += addCol.g;
			c.b += addCol.b;
			c.a += addCol.a;
			tex.SetPixel(x,y,c);
		}
		
		void OnGUI() {
			if(showMode == ShowMode.NONE) return;
			
			// The map is drawn at twice the movement map's size, flush with the right edge, and
			// the death map uses the same rect.
			Rect r = new Rect(0,0, movementMap.width*2, movementMap.height*2);
			r.x = Screen.width - r.width;
			
			if(showMode == ShowMode.MOVEMENT) {
				
				GUI.DrawTexture(r, movementMap, ScaleMode.StretchToFill, false);
				
			} else if(showMode == ShowMode.DEATHS) {
				GUI.DrawTexture(r, deathMap, ScaleMode.StretchToFill, true);
			}
			GUI.Label(r, showMode.ToString());
		}
		
		
		public void addDeath(Vector3 pos) {
			// Scales by movementMap's size, as FixedUpdate does. It adds a 0.5 red mark with
			// quarter-strength diagonals and uploads the death map at once.
			float x = pos.x + Config.mapSize;
			float y = pos.z + Config.mapSize;
			
			x *= movementMap.width/(Config.mapSize*2f);
			y *= movementMap.height/(Config.mapSize*2f);
			
			Color c = new Color(0.5f,0.1f,0.1f);
			pixelAdd(deathMap, (int)x, (int)y, c);
			
			c.r *= 0.25f;
			c.g *= 0.25f;
			c.b *= 0.25f;
			pixelAdd(deathMap, (int)x-1, (int)y-1, c);
			pixelAdd(deathMap, (int)x-1, (int)y+1, c);
			pixelAdd(deathMap, (int)x+1, (int)y-1, c);
			pixelAdd(deathMap, (int)x+1, (int)y+1, c);
			
			deathMap.Apply();
		}
	}
}
