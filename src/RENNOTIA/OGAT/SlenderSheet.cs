/*
 * A note that the local player can pick up. When that player enters the trigger on the actors
 * layer as a team 0 player, a prompt is shown. Pressing the action key then sends "TakeSheet" with
 * the UID to the server, hides the note locally and plays the taken sound. OnGUI draws the prompt
 * with a drop shadow only while the prompt flag is set.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{  
  public class SlenderSheet : MonoBehaviour 
  {
    /// <summary>
    /// Sent to the server as a string to identify this note; stays -1 until assigned.
    /// </summary>
    public int UID = -1;
    public AudioClip clip_taken;
    private int _actorLayer;
    
    private bool showActionMsg = false;

    void Start() 
    {
      _actorLayer = LayerMask.NameToLayer("actors");
    }
    
    void OnTriggerEnter(Collider other) 
    {
      if (other.gameObject.layer == _actorLayer) 
      {
        NetPlayer p = other.gameObject.transform.parent.GetComponent<NetPlayer>();
        // Only the local player's own actor toggles the prompt; other players passing through are
        // ignored.
        if (p != null && p == NetPlayer.myNetPlayer) 
        {
          // Only guards can pick up the sheets
          if (p.team != 0) 
          {
            return;
          }
          showActionMsg = true;
        }
      }
    }
    
    void OnTriggerExit(Collider other) 
    {
      if (other.gameObject.layer == _actorLayer) 
      {
        NetPlayer p = other.gameObject.transform.parent.GetComponent<NetPlayer>();
        if (p != null && p == NetPlayer.myNetPlayer) 
        {
          // Only guards can pick up the sheets
          if (p.team != 0) 
          {
            return;
          }
          showActionMsg = false;
        }
      }
    }
    
    void Update() 
    {
      if (showActionMsg)
      {
        if (PlayerInput.instance.GetKeyDown(InputKey.ACTION)) 
        {
          Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "TakeSheet", UID.ToString(), string.Empty, string.Empty);
          // Hidden at once without waiting for the server; an inactive object runs no Update or
          // OnGUI, so the prompt stops too.
          use();
          
          // Play taken sound
          AudioManager.instance.playOneShot(clip_taken, 0.3f, 1.0f, transform.position);              
        }
      }
    }
    
    void OnGUI() 
    {
      if (!showActionMsg) 
      {
        return;
      }
      if (NetworkGame.instance == null) 
      {
        return;
      }
      GUI.skin = Game.instance.guiSkin;
      if (showActionMsg)
      {
        string key = PlayerInput.instance.GetKeyString(InputKey.ACTION);
        _drawMsg(string.Format("Press <color=#d57801>{0}</color> to take the note", key));
      }
    }
    
    private void _drawMsg(string msg)
    {
      Rect rc = new Rect(0, 0, Screen.width, 50);
      // The width equals the screen width, so x is 0 and the label spans the screen at y 50.
      rc.x = (Screen.width - rc.width) / 2;
      rc.y = 50;

      // A black copy, offset 2 px right and down and passed through Utils.getUncoloredString, sits
      // under the white colored copy to form a shadow.
      GUI.color = Color.black;
      rc.x += 2;
      rc.y += 2;
      GUI.Label(rc, Utils.getUncoloredString(msg), "InGame msg");
      
      GUI.color = Color.white;
      rc.x -= 2;
      rc.y -= 2;
      GUI.Label(rc, msg, "InGame msg");      
    }
    
    public void use() 
    {
      gameObject.SetActive(false);
    }
  }
}
