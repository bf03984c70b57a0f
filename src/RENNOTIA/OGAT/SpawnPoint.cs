/*
 * Data for a spawn location: the player type it serves (guard or thief), an index and a free flag.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
  public class SpawnPoint : MonoBehaviour 
  {
    public enum PlayerType 
    {
      GUARD = 0,
      THIEF = 1
    };
    public PlayerType playerType;
    public int index;
    public bool free;
  }
}
