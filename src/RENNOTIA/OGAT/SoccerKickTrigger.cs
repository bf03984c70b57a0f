/*
 * Kick zone for the local player in "SOC" mode. Trigger events track whether the ball is inside
 * and keep its rigidbody and SoccerBall. Each frame, the left mouse button kicks with power 1 and
 * the right with power 0.65; with no button held, a light touch is made when the ball is within 1
 * unit. Every kick sends a "kickBall" message to the server with direction and power as strings,
 * then applies the kick locally through SoccerBall.kickBall.
 */
using UnityEngine;
using RENNOTIA.Util;
using RENNOTIA.OGAT;

namespace RENNOTIA.OGAT
{
  public class SoccerKickTrigger : MonoBehaviour
  {
    public bool hasBall = false;
    public Rigidbody ball;
    public SoccerBall ballScript;
    float lastKickTime = -1.0f;
    float lastSmallKickTime = -1.0f;
    
    private void OnLevelWasLoaded(int nLevel)
    {
      // Enabled only in "SOC"; hasBall is cleared on every level load.
      collider.enabled = (Game.instance.gameMode.config.modeNameShort == "SOC");
      hasBall = false;
    }

    private void Update() 
    {
      // Reads NetPlayer.myNetPlayer every frame, so a local player must exist; spectators never
      // kick.
      if (NetPlayer.myNetPlayer.spectator) 
      {
        return;
      }
      if (Input.GetMouseButton(0)) 
      {
        // DEFAULT: Pressing mouse0
        //   Kick the ball to the direction the player is looking if has the ball
        float deltaTime = Time.realtimeSinceStartup - lastKickTime;
        // Both buttons share lastKickTime, so alternating them cannot beat the 0.5 s limit.
        if (hasBall && deltaTime > 0.5f) 
        {
          lastKickTime = Time.realtimeSinceStartup;
          // The direction is forward plus an upward lift and is not normalized here: forward
          // (0,0,1) gives (0,0.35,1), and kickBall normalizes it.
          Vector3 dir = transform.forward + new Vector3(0,0.35f,0);
          float power = 1.0f;
          // Sent as "x|y|z" with two decimals, e.g. "0.00|0.35|1.00"; the power is sent with one
          // decimal.
          string s = string.Format("{0:0.00}|{1:0.00}|{2:0.00}", dir.x, dir.y, dir.z);
          Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "kickBall", s, power.ToString("f1"), string.Empty);
          ballScript.kickBall(NetPlayer.myNetPlayer, dir, power);
        }
        
      } 
      else if (Input.GetMouseButton(1)) 
      {
        // SHOOT: Pressing mouse1
        //   Kick the ball towards looking direction with strength. 
        //   Will be limited to the upper speed of the ball
        float deltaTime = Time.realtimeSinceStartup - lastKickTime;
        if (hasBall && deltaTime > 0.5f) 
        {
          lastKickTime = Time.realtimeSinceStartup;
          Vector3 dir = transform.forward + new Vector3(0,0.3f,0);
          float power = 0.65f;          
          string s = string.Format("{0:0.00}|{1:0.00}|{2:0.00}", dir.x, dir.y, dir.z);
          Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "kickBall", s, power.ToString("f1"), string.Empty);
          ballScript.kickBall(NetPlayer.myNetPlayer, dir, power);
        }
      } 
      else 
      {
        if (hasBall) 
        {
          // PASS: Touch the ball with a less radius area in the direction the player is looking
          //   If has the ball, just a bit of inpulse towards looking direction
          float deltaTime = Time.realtimeSinceStartup - lastSmallKickTime;
          if (deltaTime > 0.5) 
          {
            Vector3 pp = NetPlayer.myNetPlayer.actor.transform.position;
            Vector3 bp = ball.position;
            // Flattened to compare horizontal distance only.
            pp.y = 0;
            bp.y = 0;
            float dist = Vector3.Distance(pp, bp);
            // dot measures how directly the actor faces the ball: 1 straight ahead, 0 to the side.
            float dot = Vector3.Dot(NetPlayer.myNetPlayer.actor.transform.forward, (bp-pp).normalized);
            
            if (dist < 1.0f) 
            {
              // The cooldown restarts on any close check, even when the touch below is too weak to
              // send.
              lastSmallKickTime = Time.realtimeSinceStartup;

              Vector3 dir = transform.forward + new Vector3(0,0.1f,0);
              dir.Normalize();
              // Power is 0.5*dot, with dot clamped to 0..1 by Lerp: dot 0.5 gives 0.25. Below dot
              // 0.2 the power stays under 0.1 and no touch is made.
              float power = Mathf.Lerp(0, 0.5f, dot);
              
              if (power > 0.1f) 
              {
                string s = string.Format("{0:0.00}|{1:0.00}|{2:0.00}", dir.x, dir.y, dir.z);
                Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "kickBall", s, power.ToString("f1"), string.Empty);
                ballScript.kickBall(NetPlayer.myNetPlayer, dir, power);
              }
            }
          }
        }      
      }
    }
    
    private void OnTriggerEnter(Collider other) 
    {
      if (other.CompareTag("Ball")) 
      {
        hasBall = true;
        // Kept for kicks; exiting the trigger clears only hasBall, not these references.
        ball = other.rigidbody;
        ballScript = ball.GetComponent<SoccerBall>();
      }
    }
    
    private void OnTriggerExit(Collider other)
    {
      if (other.CompareTag("Ball")) 
      {
        hasBall = false;
      }
    }
  }
}
