/*
 * Data records and state for a content updater. FileInfo describes a file already under dataPath,
 * and DownloadInfo describes a file to fetch, with both its plain and compressed hash and size.
 * Updater holds configuration and progress state that other code reads through read-only
 * properties.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RENNOTIA.UniPatcher
{
    class FileInfo
    {
        public string filename, hash;
        public long size;

        /// <summary>
        /// Strips the dataPath prefix, so filename must start with it; with dataPath "game/" and
        /// filename "game/data/a.bin", it yields "data/a.bin".
        /// </summary>
        public string relFilename { get { return filename.Substring( Updater.dataPath.Length ); } }
    }

    class DownloadInfo
    {
        public string filename, hash;
        public long size;
        public string compressedHash;
        public long compressedSize;
        /// <summary>
        /// Starts at -1 before any progress is recorded for this file.
        /// </summary>
        public float downloadProgress = -1f;

        public DownloadInfo( string filename, string hash, long size, string compressedHash, long compressedSize )
        {
            this.filename = filename;
            this.hash = hash;
            this.size = size;
            this.compressedHash = compressedHash;
            this.compressedSize = compressedSize;
        }
    }

    public class Updater : MonoBehaviour
    {
        private const string suffix = ".upd";

        // Paths
        public static string dataPath = string.Empty;
        List<FileInfo> fileInfoList = new List<FileInfo>();

        // Config
        public string mainSceneName = string.Empty;
        public string root_HTTP_URL = string.Empty;
        /// <summary>
        /// Name of the channel to synchronize with (i.e. "latest", "stable", "beta", etc).
        /// </summary>
        public string channel = "latest";
        /// <summary>
        /// Prefab of the VersionInfo that we should use for checking current and new local version.
        /// </summary>
        public VersionInfo versionInfoPrefab;

        // Status variables
        string _progressAction = string.Empty;
        string _progressDetails = string.Empty;
        /// <summary>
        /// Hidden in the Inspector but still public, so other code can read and set the operation
        /// counters.
        /// </summary>
        [HideInInspector]
        public int numTotalOperations = 0;
        [HideInInspector]
        public int currentOpIndex = 0;
        Phase _phase;
        bool _needRestart;
        bool _restartAsAdmin;

        string remoteFilelistData = string.Empty;
        string plat = "undefined"; // Platform
        List<DownloadInfo> downloadList = new List<DownloadInfo>();

        // Public interface
        public string progressAction { get { return _progressAction; } }
        public string progressDetails { get { return _progressDetails; } }
        public bool needRestart { get { return _needRestart; } }
        public bool needRestartAsAdmin { get { return _restartAsAdmin; } }
        /// <summary>
        /// Both flags derive from _phase alone, so at most one of them is true at a time.
        /// </summary>
        public bool hasError { get { return _phase == Phase.ERROR; } }
        public bool done { get { return _phase == Phase.DONE; } }
    }
}
