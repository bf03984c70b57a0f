/*
 * Appends a resource snapshot once a minute to stats.txt in the folder above the data path, but
 * only while this instance is a network server with the dedicated server config active. The writer
 * is static, opened on the first snapshot with a UTC header and closed in OnDisable. Each snapshot
 * first unloads unused assets and forces a garbage collection. It then counts loaded objects by
 * type and writes one line with memory, clients and matches.
 */
using System;
using System.IO;
using UnityEngine;

namespace RENNOTIA.OGAT
{
  public class ServerStats : MonoBehaviour 
  {
    /// <summary>
    /// Static, so every ServerStats instance shares one writer, and disabling any of them closes it
    /// for all.
    /// </summary>
    private static StreamWriter _file = null;
    private float lastUpdateTime = -1000.0f;

    private void OnEnable() 
    {
      // Reset to -1000 so the first eligible Update logs at once instead of waiting a minute.
      lastUpdateTime = -1000.0f;
    }

    private void OnDisable()
    {
      if (_file != null) 
      {
        _file.Close();
        _file = null;
      }
    }
    
    private void openFile()
    {
      // Opened in append mode, so earlier sessions stay in the file and the header marks where
      // each one starts.
      _file = new StreamWriter(Application.dataPath + "/../stats.txt", true);
      _file.WriteLine("\n\n");
      _file.WriteLine(string.Format("========== {0} ==========", DateTime.UtcNow.ToString()));
      _file.Flush();      
    }

    private void Update()
    {
      if (!Network.isServer || !Config.dedicated_server_active)
      {
        return;
      }
      
      float deltaTime = Time.realtimeSinceStartup - lastUpdateTime;
      if (deltaTime > 60.0f)
      {
        lastUpdateTime = Time.realtimeSinceStartup;
        if (_file == null)
        {
          openFile();
        }
        
        // Cleanup runs before counting so the numbers reflect objects still loaded after
        // unloading.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        DateTime now = DateTime.UtcNow;
        
        int numObjs = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)).Length;
        int numTextures = Resources.FindObjectsOfTypeAll(typeof(Texture)).Length;
        int numAudioClips = Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length;
        int numMeshes = Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length;
        int numMaterials = Resources.FindObjectsOfTypeAll(typeof(Material)).Length;
        int numGameObjs = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length;
        int numComponents = Resources.FindObjectsOfTypeAll(typeof(Component)).Length;
        
        // Fixed-width fields keep the columns aligned; for example, {7,5} right-aligns memory in
        // five characters.
        _file.WriteLine(string.Format(
          "[I] {0}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}.{6:000}    Mem:{7,5} KiB - Clients:{8,2} - Matches:{9,3} - nObjs:{10,5} - nTex:{11,4} - nAudioClips:{12,3} - nMeshes:{13,3} - nMats:{14,3} - nGO:{15,4} - nComp:{16,5}",
            now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond,                                             // date
            GC.GetTotalMemory(false) / 1000,  // memory
            Network.connections.Length,       // clients
            Server.instance.numMatches,       // matches
            numObjs,                          // nObjs
            numTextures,                      // nTex
            numAudioClips,                    // nAudioClips
            numMeshes,                        // nMeshes
            numMaterials,                     // nMaterials
            numGameObjs,                      // nGOs
            numComponents                     // nComp
          ));
        // Flushed after each line so it reaches disk without waiting for Close.
        _file.Flush();
      }
    }
  }
}
