/*
 * Networked soccer ball. The writer's OnSerializeNetworkView sends the rigidbody position as three
 * shorts and the velocity as three bytes packed into one int. Receivers decode these into paired
 * ring buffers. FixedUpdate then blends the local rigidbody toward each sample, more strongly the
 * farther the ball is from the local player. Collisions and kicks play sounds scaled by speed or
 * power.
 */
using UnityEngine;

using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
  public class SoccerBall : MonoBehaviour
  {
    /// <summary>
    /// Caps kick speed, sets the ±20 range used to quantize velocity, and is the speed that gives
    /// full bounce strength.
    /// </summary>
    private const float maxBallSpeed = 20.0f;
    public AudioClip clip_bounce1;
    public AudioClip clip_kick1;
    
    private float lastHitSndTime = 0.0f;
    public AudioSFXSettings audioSfxSettings;

    public float syncAmount = 0.0f;
    
    /// <summary>
    /// Position and velocity are pushed and popped together, so the two buffers stay paired.
    /// </summary>
    private RingBuffer<Vector3> pos_buf = new RingBuffer<Vector3>(256);
    private RingBuffer<Vector3> vel_buf = new RingBuffer<Vector3>(256);
    
    private void Awake() 
    {
      if (NetPlayer.myNetPlayer != null) 
      {
        transform.parent = NetPlayer.myNetPlayer.transform;
      }
    }

    private void OnEnable() 
    {
      // Only the server checks the mode, and it removes a ball used outside "SOC".
      if (Network.isServer && Game.instance.gameMode.config.modeNameShort != "SOC")
      {
        Debug.LogError("Ball used outside SOCCER?!");
        destroyBall();
      }
    }

    public void destroyBall() 
    {
      // Buffered RPCs for this view are removed before the object is destroyed on the network.
      Network.RemoveRPCs(networkView.viewID);
      Network.Destroy(gameObject);
    }

    private void OnCollisionEnter(Collision coll) 
    {
      if (coll.collider.isTrigger) 
      {
        return;
      }
      // Bounce sounds are limited to one per 0.1 s.
      float deltaTime = Time.realtimeSinceStartup - lastHitSndTime;
      if (deltaTime < 0.1f) 
      {
        // wait for the sound to end
        return;
      }
      lastHitSndTime = Time.realtimeSinceStartup;
      
      // Strength is the relative speed over maxBallSpeed: 10 gives 0.5, and the volume is then
      // 0.5*0.5*0.3 = 0.075.
      float strength = Mathf.Lerp(0.0f, 1.0f, coll.relativeVelocity.magnitude / maxBallSpeed);

      strength = Mathf.Clamp01(strength);
      AudioManager.instance.playOneShot(clip_bounce1, strength * strength * 0.3f, 1.0f, transform.position);
    }
    
    //---------------------------------------------------------
    private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) 
    {
      Vector3 vp = Vector3.zero;
      byte b1, b2, b3;
      // The fourth packed byte carries nothing and is always written as 0.
      byte b4 = 0;
      
      if (stream.isWriting) 
      {
        vp = rigidbody.position;
        // Each axis is encoded against Config.mapSize, so both ends must use the same map size.
        short s = Utils.encodePlayerPos(vp.x, Config.mapSize);
        stream.Serialize(ref s);
        s = Utils.encodePlayerPos(vp.y, Config.mapSize);
        stream.Serialize(ref s);
        s = Utils.encodePlayerPos(vp.z, Config.mapSize);
        stream.Serialize(ref s);
      
        b1 = Utils.float2byte(rigidbody.velocity.x, -maxBallSpeed, maxBallSpeed);
        b2 = Utils.float2byte(rigidbody.velocity.y, -maxBallSpeed, maxBallSpeed);
        b3 = Utils.float2byte(rigidbody.velocity.z, -maxBallSpeed, maxBallSpeed);
        
        int extra = Utils.packBytes(b1, b2, b3, b4);
        stream.Serialize(ref extra);
      }
      else
      {
        // Reads must follow the write order: three shorts, then the packed int.
        short s = 0;
        stream.Serialize(ref s);
        vp.x = Utils.decodePlayerPos(s, Config.mapSize);
        s = 0;
        stream.Serialize(ref s);
        vp.y = Utils.decodePlayerPos(s, Config.mapSize);
        s = 0;
        stream.Serialize(ref s);
        vp.z = Utils.decodePlayerPos(s, Config.mapSize);

        pos_buf.push(vp);

        int extra = 0;
        stream.Serialize(ref extra);
        Utils.unpackBytes((uint)extra, out b1, out b2, out b3, out b4);
        
        // vp is reused to hold the decoded velocity.
        vp.x = Utils.byte2float(b1, -maxBallSpeed, maxBallSpeed);
        vp.y = Utils.byte2float(b2, -maxBallSpeed, maxBallSpeed);
        vp.z = Utils.byte2float(b3, -maxBallSpeed, maxBallSpeed);
        
        vel_buf.push(vp);
      }
    }

    private void FixedUpdate() 
    {
      // Every queued sample is applied this step, each one blending from the previous result.
      while (pos_buf.avail > 0)
      {
        var pos = pos_buf.pop();
        var vel = vel_buf.pop();
        
        float dist = Vector3.Distance(NetPlayer.myNetPlayer.actor.transform.position, rigidbody.position);
        // syncAmount is 0 within 0.5 of the local actor and rises linearly to 0.5 at 5.5 or more;
        // at distance 3 it is 2.5/5*0.5 = 0.25. Near the local player, local physics dominates.
        syncAmount = Mathf.Lerp(0.0f, 0.5f, Mathf.Clamp(dist - 0.5f, 0, 5.0f) / 5.0f);
        
        rigidbody.position = Vector3.Lerp(rigidbody.position, pos, syncAmount);
        rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, vel, syncAmount);

        transform.position = rigidbody.position;
      }
    }
    
    /// <summary>
    /// Nudges the ball 0.1 along dir, then sets its velocity to normalized dir times 18 times
    /// power, capped at maxBallSpeed. Power 1 gives 18; power 1.2 would give 21.6 and is cut to 20.
    /// </summary>
    public void kickBall(NetPlayer kicker, Vector3 dir, float power)
    {
      Vector3 p = rigidbody.position;
      p += dir * 0.1f;
      rigidbody.position = p;
      rigidbody.velocity *= 0.5f;
      rigidbody.angularVelocity *= 0.5f;
      Vector3 vel = dir.normalized * 18.0f * power;
      if (vel.magnitude > maxBallSpeed) 
      {
        vel = vel.normalized * maxBallSpeed;
      }
      rigidbody.velocity = vel;
      
      // NOTE: kicks could be heard more in the future maybe based on sound_size attribute. Hardcoded for the moment
      float vol = 0.5f * (power*power);
      // Kick volume is 0.5*power², so the 0.65 shot plays at about 0.21.
      AudioManager.instance.playOneShot(clip_kick1, vol, 1.0f, transform.position);
    }
  }
}
