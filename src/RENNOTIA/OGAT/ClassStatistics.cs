/*
 * Adds up how long non-spectator players spend in each class per team during a match, and reports
 * each class used for over a minute as an analytics event. Start builds one counter per class
 * prefab. Update adds frame time to the counter at the player's class index. send flushes and
 * resets every counter, so Start must run first.
 */
using UnityEngine;

namespace RENNOTIA.OGAT{
	public class ClassStatistics : MonoBehaviour {
		
		[System.Serializable]
		public class ClassStat{
			public string className;
			public float usageTime;
		}
		
		public ClassStat[] blueClassStats;
		public ClassStat[] redClassStats;
		
		// Use this for initialization
		void Start () {
			Game g = Game.instance;
			// Each counter keeps its prefab's index, because Update indexes these arrays by the
			// player's class index.
			blueClassStats = new ClassStat[g.prefab_blueClasses.Length];
			for(int i = 0; i < g.prefab_blueClasses.Length; i++){
				ClassStat cstat = new ClassStat();
				cstat.className = g.prefab_blueClasses[i].className;
				blueClassStats[i] = cstat;
			}
			
			redClassStats = new ClassStat[g.prefab_redClasses.Length];
			for(int i = 0; i < g.prefab_redClasses.Length; i++){
				ClassStat cstat = new ClassStat();
				cstat.className = g.prefab_redClasses[i].className;
				redClassStats[i] = cstat;
			}
		}
		
		// Update is called once per frame
		void Update () {
			if(Game.instance.currentState != Game.instance.state_inGame) return;
			
			float delta = Time.deltaTime;
			
			for(int p = 0; p < NetPlayer.players.Count; p++){
				NetPlayer np = NetPlayer.players[p];
				if(np.spectator) continue;
				try{
					// Team 0 counts as blue and team 1 as red; other team values are ignored.
					if(np.team == 0){
						blueClassStats[np.getClassIndex()].usageTime += delta;
					}
					else if(np.team == 1){
						redClassStats[np.getClassIndex()].usageTime += delta;
					}
				}
				catch(System.Exception e){}
			}
		}
		
		public void send(){
			foreach(ClassStat cstat in blueClassStats){
				// Only totals over 60 seconds are reported, yet every counter is reset, so 45
				// seconds of use is dropped, not carried over.
				if(cstat.usageTime > 60f) Analytics.NewEvent("ClassUsage", 0, cstat.className);
				cstat.usageTime = 0;
			}
			foreach(ClassStat cstat in redClassStats){
				if(cstat.usageTime > 60f) Analytics.NewEvent("ClassUsage", 0, cstat.className);
				cstat.usageTime = 0;
			}
		}
	}
}
