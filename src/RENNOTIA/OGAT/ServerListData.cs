using System;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTIA.OGAT
{
  public class ServerListData 
  {
    private List<ServerInfo> _servers = new List<ServerInfo>();
    
    public ServerListData()
    {
    }
    
    public void reset()
    {
      _servers.Clear();
    }
    
    public int serverCount
    {
      get { return _servers.Count; }
    }
    
    public ServerInfo getServer(int index)
    {
      return _servers[index];
    }
    
    /**
     * Adds or updates a hostdata to our list.
     * If the hostdata already exists, we just update the values. Else we add a new entry.
     */
    public void addServer(HostData hd)
    {
      // Check if a similar server already exists in the list
      for (int i = 0; i < _servers.Count; ++i)
      {
        HostData shd = _servers[i].hostData;
        // A server is identified by its first IP and its port; a matching entry keeps its HostData
        // object and only copies the changing fields.
        if (hd.ip[0] == shd.ip[0] && hd.port == shd.port)
        {
          // This server is already in the list.
          shd.gameName = hd.gameName;
          shd.connectedPlayers = hd.connectedPlayers;
          shd.playerLimit = hd.playerLimit;
          shd.comment = hd.comment; 
          _servers[i].alive = true;
          return;
        }
      }
      
      // Nop, dont have it yet. Add new scserver to the list
      ServerInfo si = new ServerInfo();
      si.hostData = hd;
      si.alive = true;
      // Country and distance are worked out only when the entry is added, so a later change of
      // field 1 in the comment is not picked up.
      string[] w = si.hostData.comment.Split('|');
      si.country = (w.Length > 1) ? w[1] : string.Empty;
      si.distance = CountryCodes.distance(Game.instance.myCountry, si.country);
      _servers.Add(si);
    }

    /**
     * Should be called before an update. It will set the alive flag to
     * false in all servers.
     *
     * Must be matched with endUpdate
     */
    public void startUpdate()
    {
      for (int i = 0; i < _servers.Count; ++i)
      {
        _servers[i].alive = false;
      }
    }
    
    /**
     * Removes old entries that are have not been updated since the last update
     */
    public void endUpdate()
    {
      // Dead entries are collected first so the list is not changed while it is being scanned.
      List<ServerInfo> dead = new List<ServerInfo>();
      for (int i = 0; i < _servers.Count; ++i)
      {
        if (_servers[i].alive == false)
        {
          dead.Add(_servers[i]);
        }
      }
      
      for (int i = 0; i < dead.Count; ++i)
      {
        HostData hd = dead[i].hostData;
        
        int foundIndex = -1;
        for (int j = 0; j < _servers.Count; ++j)
        {
          // Matched by HostData reference, which addServer never replaces for an existing entry.
          if (_servers[j].hostData == hd)
          {
            foundIndex = j;
            break;
          }
        }
        if (foundIndex == -1)
        {
          throw new Exception("Server not found");
        }
        
        _servers.RemoveAt(foundIndex);        
      }
      
      _sortList();
    }
    
    /**
     * Sorts the server list
     */
    private void _sortList()
    {
      // Update the ServerInfo 
      for (int i = 0; i < _servers.Count; ++i)
      {
          // update() must run before Sort so isDedicated is current when CompareTo reads it.
          _servers[i].update();
      }
      _servers.Sort();
    }    
  }
}
