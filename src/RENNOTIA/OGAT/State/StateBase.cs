/*
 * Base for screen states: holds the Game reference and declares enter and exit hooks.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public abstract class StateBase : MonoBehaviour
	{
		public Game game;
		
		protected StateBase() { }
		
		protected StateBase(string stateName) { }
		
		public abstract void OnEnterState(string prevStateName);
		
		public abstract void OnExitState(string nextStateName);
	}
}
