/*
 * Wraps one HostData entry with values parsed from its '|'-separated comment, plus a country, a
 * distance and a Ping. update() re-reads the comment on every call. For hosts whose field 3
 * reports a publicly connectable tester status, it also replaces the Ping at most once a minute.
 * CompareTo orders entries for List.Sort: dedicated servers come first within one country, and the
 * rest go by ascending distance. update() must therefore run before sorting so the dedicated flag
 * is current.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace RENNOTIA.OGAT
{
  public class ServerInfo : IComparable
  {
    public HostData hostData;

    // Used mostly to know if user closed its server while main menu was still refreshing servers
    public bool alive = false; 
    
    public bool isFull = false;
    public bool isDedicated = false;
    public bool isStandalone = false;
    public string adminName = string.Empty;
    public string accountType = string.Empty;
    public Ping ping;
    public bool standaloneContentOnly = false;
    public bool premiumOnly = false;
    
    /// <summary>
    /// Stays -1 until a distance is assigned; CompareTo sorts ascending on it.
    /// </summary>
    public float distance = -1.0f;
    public string country = string.Empty;
    /// <summary>
    /// Starts at -1000 so the first update() passes the 60-second ping throttle: 5 s after startup,
    /// 5 - (-1000) = 1005 &gt; 60.
    /// </summary>
    public float lastPingUpdate = -1000.0f;
    
    public ServerInfo()
    {
    }

    /**
     * Updates the server with the value stored in the comment field
     */
    public void update()
    {
      // Fields by index: 0 "D" means dedicated, 3 is the tester status number, 7 is the admin, 8
      // the account type, 9 and 10 are "S" flags and 11 "P" is premium. Absent fields fall back to
      // empty or false, except 10 and 11, which keep their previous values.
      string[] w = hostData.comment.Split('|');
      isDedicated = (w[0] == "D");
      if (isDedicated)
      {
        isFull = (hostData.connectedPlayers == hostData.playerLimit);
      }
      else
      {
        isFull = (hostData.connectedPlayers == hostData.playerLimit);
      }
      adminName = (w.Length > 7) ? w[7] : string.Empty;
      accountType = (w.Length > 8) ? w[8] : string.Empty;
      isStandalone = (w.Length > 9 && w[9] == "S");
      if (w.Length > 10)
      {
        standaloneContentOnly = (w[10] == "S");
      }
      if (w.Length > 11)
      {
        premiumOnly = (w[11] == "P");
      }
      
      int testValue;
      if (w.Length > 3 && int.TryParse(w[3], out testValue))
      {
        ConnectionTesterStatus testResult = (ConnectionTesterStatus)testValue;
        if (testResult == ConnectionTesterStatus.PublicIPIsConnectable && Time.realtimeSinceStartup - lastPingUpdate > 60.0f)
        {
          if (ping != null)
          {
            ping.DestroyPing();
          }
          // Pings the first listed IP; the old Ping is destroyed first so each entry keeps one
          // Ping.
          ping = new Ping(hostData.ip[0]);
          lastPingUpdate = Time.realtimeSinceStartup;
        }
      }
    }
    
    /** 
     * Comparision method needed for the Sort() function
     */
    public int CompareTo(object obj)
    {
      ServerInfo t = (ServerInfo)obj;
      // Equals is not overridden in this class, so this is reference identity: only the same
      // instance compares as 0.
      if (Equals(t))
      {
        return 0;
      }

      if (country == t.country)
      {
        // If they are from same countru, show official server first
        if (isDedicated && !t.isDedicated)
        {
          return -1;
        }
        if (!isDedicated && t.isDedicated)
        {
          return 1;
        }
      }
      // Otherwise the nearer one comes first: distances 100 and 250 give -1 for the 100 entry.
      // Equal distances also give -1.
      return distance > t.distance ? 1 : -1;
    }
  }
}
