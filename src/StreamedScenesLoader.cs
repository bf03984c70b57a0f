/*
 * Downloads one asset bundle when the component starts, from Unity's cache if version 0 is already
 * stored there, and logs the loaded bundle or the error.
 */
using UnityEngine;
using System.Collections;

public class StreamedScenesLoader : MonoBehaviour {
 
    IEnumerator Start() {
        WWW download = WWW.LoadFromCacheOrDownload(
			"http://cdn.example/OGAT/web/levels3.unity3d", 0);
			
        yield return download;
        	Debug.Log("=== Streamed levels downloaded ===");
        	
        if (download.error != null) {
            Debug.LogError(download.error);
            yield break;
        }
        
        AssetBundle bundle = download.assetBundle;
        
        
        Debug.Log("bundle caricato");
        Debug.Log(bundle);
    }
}
