/*
 * Drains hp from team 0 players inside this trigger while its owner is on team 1 in "SL" mode, and
 * drives that mode's noise and heartbeat audio. Trigger events maintain nearPlayers. Each physics
 * step applies distance-based area damage, plus torchlight damage when a guard with the spotlight
 * on faces the owner and a raycast finds no closer solid blocker. On the server, players at 1 hp
 * or less are reported dead, and living nearby players' hp is broadcast four times a second.
 */
using UnityEngine;
using System.Collections.Generic;
using RENNOTIA.OGAT;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
  public class SlenderDamageTrigger : MonoBehaviour 
  {
    private int _actorLayer;
    public NetPlayer netPlayer;
    
    /// <summary>
    /// Read through .val; the two maxima scale their curves and serve as denominators for the
    /// volume ratio.
    /// </summary>
    public SafeFloat maxDamage = new SafeFloat(100.0f);
    public AnimationCurve areaDmgByDistance;
    public AnimationCurve torchDmgByDistance;

    public SafeFloat torchlightMaxDamage = new SafeFloat(10.0f);
    private float timeFromLastHPUpdate = 0.0f;
    
    public bool inTorchlight = false;
    public AudioSource noiseSrc;
    public AudioSource heartBeatSrc;
    
    /// <summary>
    /// One entry is added per enter event and Remove drops one per exit, so the list follows
    /// trigger overlaps rather than unique players.
    /// </summary>
    public List<NetPlayer> nearPlayers = new List<NetPlayer>();
   
    public LayerMask layerMask;
    
    private void Start() 
    {
      _actorLayer = LayerMask.NameToLayer("actors");
      if (this.netPlayer == null) 
      {
        netPlayer = transform.parent.parent.GetComponent<NetPlayer>();
      }   
    }
    
    private void OnLevelWasLoaded(int nLevel)
    {
      // The collider runs only in "SL" mode, and players from the previous level are dropped.
      collider.enabled = (Game.instance.gameMode.config.modeNameShort == "SL");
      nearPlayers.Clear();
    }
    
    private void OnTriggerEnter(Collider other) 
    {
      if (netPlayer == null) 
      {
        return;
      }
      // The mode is re-checked on every enter; outside "SL" the collider is switched off and the
      // list emptied.
      collider.enabled = (Game.instance.gameMode.config.modeNameShort == "SL");
      if (collider.enabled)
      {
        if (other.gameObject.layer == _actorLayer)
        {
          if (netPlayer.team == 1)
          {
            NetPlayer np_other = other.transform.parent.GetComponent<NetPlayer>();
            if (np_other.team == 0) 
            {
              // only guards get involved
              nearPlayers.Add(np_other); 
            }
          }
        }
      }
      else
      {
        nearPlayers.Clear();
      }
    }
    
    private void OnTriggerExit(Collider other)
    {
      if (other.gameObject.layer == _actorLayer)
      {
        if (netPlayer.team == 1)
        {
          NetPlayer np_other = other.transform.parent.GetComponent<NetPlayer>();
          if (np_other.team == 0) 
          {
            nearPlayers.Remove(np_other); 
          }
        }
      }
    }
    
  	private void FixedUpdate() 
    {
      // The decay runs before any early return, so the sound fades whenever damage stops: 0.95^20
      // ≈ 0.36 after 20 steps.
      noiseSrc.volume *= 0.95f;
      heartBeatSrc.volume *= 0.95f;
      
      if (Game.instance.currentState != Game.instance.state_inGame) 
      {
        return;
      }
      if (netPlayer == null) 
      {
        netPlayer = transform.parent.parent.GetComponent<NetPlayer>();
      }
      if (netPlayer.useInvisibleMat) 
      {
        return;
      }      
      if (netPlayer.spectator) 
      {
        return;
      }
      if (Game.instance.gameMode.config.modeNameShort != "SL") 
      {
        return;
      }      
      

      inTorchlight = false;
      // The decayed volume is the starting point that each damaging player pulls toward its own
      // level.
      float maxVol = noiseSrc.volume;
      for (int i = 0; i < nearPlayers.Count; ++i)
      {
        NetPlayer np_other = nearPlayers[i];
        if (np_other.hp < 1.0f) 
        {
          continue;
        }
        if (np_other.actor == null)
        {
          continue;
        }

        // damage given depending on distance      
        float dist = Vector3.Distance(transform.position, np_other.actor.transform.position);
        // Curve values below zero are clamped. With maxDamage 100 and a curve value of 0.5 at this
        // distance, area damage is 50 per second.
        float areaDamage = (maxDamage.val * Mathf.Max(0.0f, areaDmgByDistance.Evaluate(dist)));

        // Now look for torchlight
        float torchlightDamage = 0.0f;
        bool guardTorchlight;
        // A player without a localPlayer component is read through remotePlayer.
        if (np_other.localPlayer != null) 
        {
          guardTorchlight = np_other.localPlayer.spotlightEnabled;
        } 
        else 
        {
          guardTorchlight = np_other.remotePlayer.spotlightEnabled;
        }
        if (guardTorchlight) 
        {
          // Horizontal unit direction from the guard to the owner.
          Vector3 dir = (netPlayer.actor.transform.position - np_other.actor.transform.position);
          dir.y = 0.0f;
          dir.Normalize();
          
          // Check angle between slender and guard
          float dot = Vector3.Dot(np_other.actor.transform.forward, dir);
          // 0.93 is the cosine of about 21.6°, so the guard must face within roughly 22° of the
          // owner.
          if (dot > 0.93f)
          {
            // Perform raycast to see if obstacles
            Vector3 slenderHeadPosition = netPlayer.actor.transform.position;
            slenderHeadPosition.y += 1.5f;
            // The ray is cast from 1.5 above the owner back toward the guard, up to 15 units.
            // RaycastAll returns hits unordered, so the nearest non-trigger hit is found by hand.
            // The search starts at infinite distance so any hit replaces it.
            RaycastHit[] hits = Physics.RaycastAll(slenderHeadPosition, -dir, 15.0f, layerMask);
            
            // find closest hit
            RaycastHit foundHit;
            foundHit = new RaycastHit();
            foundHit.distance = float.PositiveInfinity;
            foreach (var hit in hits) 
            {
              if (hit.collider.isTrigger) 
              {
                continue;
              }
              if (hit.distance < foundHit.distance) 
              {
                foundHit = hit;
              }
            } // for
            
            // The light counts only if the nearest solid hit is on the actors layer; any closer
            // blocker cancels it.
            if (foundHit.collider != null && foundHit.collider.gameObject.layer == _actorLayer) 
            {
              Actor actor = foundHit.collider.GetComponent<Actor>();

              Debug.DrawLine(slenderHeadPosition, foundHit.point, Color.blue, 1.0f);
              torchlightDamage = (torchlightMaxDamage.val * Mathf.Max(0.0f, torchDmgByDistance.Evaluate(foundHit.distance)));
              inTorchlight = true;
            }
            else
            {
              Debug.DrawLine(slenderHeadPosition, foundHit.point, Color.red, 1.0f);              
            }
          }
        }
      
        if (areaDamage > 0.0f || torchlightDamage > 0.0f)
        {
          // The volume target is the larger damage ratio. Lerping 2% per player each step moves
          // the volume from 0 to 0.02 toward a target of 1.
          float vol = Mathf.Max(areaDamage / maxDamage.val, torchlightDamage / torchlightMaxDamage.val);
          maxVol = Mathf.Lerp(maxVol, vol, 0.02f);
          
          // The larger of the two rates applies, not their sum, scaled per step: 50 per second at
          // a 0.02 s step removes 1 hp.
          float d = Mathf.Max(areaDamage, torchlightDamage) * Time.fixedDeltaTime;
          np_other.hp -= d;
          np_other.pain = 1.0f;
        }

        if (Network.isServer) 
        {
          // Only the server reports deaths, and it sends the final hp to everyone first.
          if (np_other.hp <= 1.0f) 
          {
            Server.instance.networkView.RPC("C_newHP", RPCMode.All, np_other.networkView.viewID, np_other.hp);
            Server.death(netPlayer, np_other);
          }
        }
        
        // Only the target of the attack will listen to the sound for this to be realistic
        if (NetPlayer.myNetPlayer == null || NetPlayer.myNetPlayer.team == 1) 
        {
          if (netPlayer != NetPlayer.myNetPlayer)
          {
            maxVol = 0.0f;
          }
        } 
        else if (!np_other.networkView.isMine) 
        {
          maxVol = 0.0f;
        }
        
      }
      // The heartbeat plays at half the noise volume.
      noiseSrc.volume = maxVol;
      heartBeatSrc.volume = maxVol * 0.5f;

      // NOTE: This will not handle multiple slenders with the same target, since no worry about storyline mode
      //       and multiple slenders, but if this function is used in more modes, need to be handled
      if (Network.isServer) 
      {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step. Subtracting 0.25 instead of
        // zeroing keeps the remainder, which holds the broadcast rate at four per second.
        timeFromLastHPUpdate += Time.deltaTime;
        if (timeFromLastHPUpdate > 0.25f) 
        {
          timeFromLastHPUpdate -= 0.25f;
          foreach (NetPlayer np_other in nearPlayers)
          {
            if (np_other.hp < 1.0f) 
            {
              continue;
            }

            Server.instance.networkView.RPC("C_newHP", RPCMode.All, np_other.networkView.viewID, np_other.hp);
          }
        }
      }
      
  	}
  }
}
