/*
 * Keeps the app's downloadable data (rules, localization and platform asset files) in step with a
 * server lookup table of file versions. UpdateData asks the network layer for the table, and
 * onUpdateData parses it. It then compares the table with the local versions from
 * GetLocalAssetsLut and starts the DownloadAndSave coroutine for newer or missing files. Each file
 * is fetched from prefix + version + "/" + path and written under persistentDataPath, with up to
 * three tries. EndDownload saves the server table to disk only after a run without errors and
 * fires onDataUpdated, so a failed run is compared against the old table next time.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using SimpleJSON;

using System;
using System.Collections.Generic;


public class ResourceLoader {

	/// <summary>
	/// Result kinds passed to onDataUpdated: DISK_FULL is set when free space is short or
	/// IsDiskFull matches a failed write, and REQUEST_FAILED when the server response does not
	/// parse as a JSON object.
	/// </summary>
	public enum EDownloadErrorType {
		NONE,

		REQUEST_FAILED,
		DISK_FULL,

		OTHER
	};

	/// <summary>
	/// Called once per run from EndDownload; type is NONE on success, and it can also stay NONE
	/// when files failed for reasons other than disk space.
	/// </summary>
	public delegate void OnDataUpdated(bool thereWasAnError, EDownloadErrorType type);

	public static OnDataUpdated onDataUpdated;
	/// <summary>
	/// Raw server table from the last onUpdateData; EndDownload writes it to the versions file only
	/// after a run without errors.
	/// </summary>
	static public string lastResponse = string.Empty;
    /// <summary>
    /// Files left in the current run; it is counted down once per file whether that file succeeded
    /// or not, and is read with maxToDownload by GetProgess.
    /// </summary>
    static public int numToDownload;
    static public int maxToDownload;
    /// <summary>
    /// The request in flight, read by the byte progress methods and set back to null when the run
    /// ends.
    /// </summary>
    static WWW request;
    /// <summary>
    /// URL base taken from the first top-level key of the server table; DownloadAndSave and
    /// ObtainAssetURL put it in front of every file URL.
    /// </summary>
    static string lastServerPrefix = string.Empty;
    /// <summary>
    /// Flat map of relative path to version from the last server table, across all groups and
    /// folders, not only the ones that get downloaded.
    /// </summary>
    static private Dictionary<string, int> assetsLUT;
        
    /// <summary>
    /// Saved copy of the last server table; GetLocalAssetsLut merges it with the built-in table.
    /// </summary>
    public static string GetVersionsFilePath() {
    	return Application.persistentDataPath + "/latestAssetsLUT";
    }   
    
    /// <summary>
    /// Starts a run; the response comes back through onUpdateData, and the outcome reaches
    /// onDataUpdated.
    /// </summary>
    public static void UpdateData()
    {
        InstanceManager.RequestNetwork.UpdateAssets(onUpdateData);
    }

    /// <summary>
    /// Drops the saved table and the three downloaded folders. The next run then compares only
    /// against the built-in table and fetches again every file the server lists with a higher
    /// version.
    /// </summary>
    public static void ResetData () 
    {       
        // Delete assetsLUT      
        File.Delete(GetVersionsFilePath());

        // Delete rules
        if(Directory.Exists(Application.persistentDataPath + "/" + "rules")) {
            Directory.Delete(Application.persistentDataPath + "/" + "rules", true);
        }

        // Delete localization
        if(Directory.Exists(Application.persistentDataPath + "/" + "localization")) {
            Directory.Delete(Application.persistentDataPath + "/" + "localization", true);
        }

        // Delete assets
        if(Directory.Exists(Application.persistentDataPath + "/" + AssetLoader.GetAssetLoaderPlatform())) {
            Directory.Delete(Application.persistentDataPath + "/" + AssetLoader.GetAssetLoaderPlatform(), true);
        }
    }

    
    /// <summary>
    /// Handles the server table. It keeps only paths under rules/, localization/ or the platform
    /// folder that also resolve inside persistentDataPath. It queues each one that is missing
    /// locally or has a higher server version: local 3 and server 5 queues the file, while local 5
    /// and server 5 skips it. With nothing to fetch the run ends at once as a success, which also
    /// saves the new table.
    /// </summary>
    public static void onUpdateData (string response, string cmd, string responseStatus) {
        Debug.Log("onUpdateData");

        List<string> folders = new List<string>();
        folders.Add("rules/");
        folders.Add("localization/");
        folders.Add(AssetLoader.GetAssetLoaderPlatform() + "/");

        InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.PREPROCESS, false);

        // El servidor manda el lut, lo cargo en una variable
        lastResponse = response;
        JSONClass json = JSON.Parse(response) as JSONClass;
        lastServerPrefix = string.Empty;
        if (json != null)
        {
            InstanceManager.Instance.tempAssetsLUT = json;
            // Only the first top-level key is taken as the prefix, in the order of the parsed
            // object's dictionary.
            using (Dictionary<string, JSONNode>.KeyCollection.Enumerator enumerator = json.m_Dict.Keys.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    lastServerPrefix = enumerator.Current;
                }
            }
        }
        Debug.Log("downloaded assetsLUT from server: " + json);

        // An unparsable response ends the update with an error before the LUT is read.
        if (json == null) {
            EndDownload(true, EDownloadErrorType.REQUEST_FAILED);
            return;
        }
        // assetsLUT is replaced with the whole server table before any filtering, so
        // ObtainAssetURL can answer for every listed path.
        assetsLUT = ParseAssetsLUT(json);
    
        // Busca los files con versiones anteriores a las del server
        Dictionary<string, int> localAssetsLut = GetLocalAssetsLut();

        Dictionary<string, int> filesToUpdate = new Dictionary<string, int>();
        foreach(KeyValuePair<string, int> pair in assetsLUT) {
            bool include = false;
            // include only some of the paths
            foreach(string availableFolder in folders) {
                // The containment check keeps paths such as ones with .. from being written
                // outside the data folder.
                if(pair.Key.StartsWith(availableFolder) && IsInsideDataFolder(pair.Key)) {
                    include = true;
                    break;
                }    
            }

            if(include) {            

                if(localAssetsLut.ContainsKey(pair.Key)) {
                    if(pair.Value > localAssetsLut[pair.Key]) {
                        filesToUpdate.Add(pair.Key, pair.Value);
                    }    
                } else {
                    filesToUpdate.Add(pair.Key, pair.Value);
                }

            }

        }
        
        if(filesToUpdate.Count > 0) {
            // The coroutine runs on the network component, since this static class has no object
            // of its own to run it on.
            InstanceManager.RequestNetwork.StartCoroutine( DownloadAndSave(filesToUpdate, lastServerPrefix) );
        } else {
            EndDownload();
        }
    }
    

    /// <summary>
    /// Flattens a table of the form {group: {path: version}} into path → version. When a path
    /// appears in two groups the first one seen is kept and an error is logged. With removeBundles,
    /// each path ending in .manifest is dropped together with the same path without that suffix:
    /// "a/b.manifest" removes both "a/b.manifest" and "a/b".
    /// </summary>
    static private Dictionary<string, int> ParseAssetsLUT(JSONClass json, bool removeBundles = false) {
        Dictionary<string, int> returnAssetsLUT = new Dictionary<string, int>();


        // recorro el lut
        Dictionary<string, JSONNode>.KeyCollection keysPropertiesList = json.m_Dict.Keys;
        Dictionary<string, JSONNode> rawAssetDicc = json.m_Dict;
        foreach(string assetType in keysPropertiesList) {
            foreach(string archivo in rawAssetDicc[assetType].AsObject.m_Dict.Keys) {
                int version = rawAssetDicc[assetType].AsObject.m_Dict[archivo].AsInt;
                if (!returnAssetsLUT.ContainsKey(archivo)) {
                    returnAssetsLUT.Add(archivo, version);
                }
                else {
                    Debug.LogError("Error loading assets lut. " + archivo + " is duplicated");
                }                
            }
        }

        if(removeBundles) { // remove bundles? (for local, while reading from resources)
            // remuevo manifests y sus bundles del diccionario
            List<string> bundlesAndManifests = new List<string>();
            foreach(KeyValuePair<string, int> pair in returnAssetsLUT) {
                if(pair.Key.EndsWith(".manifest")) {
                    string manifestName = pair.Key;
                    bundlesAndManifests.Add(manifestName);
                    bundlesAndManifests.Add(manifestName.Substring(0, manifestName.LastIndexOf(".manifest")));
                }
            }
            
            for(int i=0; i<bundlesAndManifests.Count; ++i) {
                returnAssetsLUT.Remove(bundlesAndManifests[i]);
            }
        }

        return returnAssetsLUT;
    }
    

    static private Dictionary<string, int> GetLocalAssetsLut() {
        
        // 1. Load assetsLut
        TextAsset res = (TextAsset)Resources.Load("assetsLUT", typeof(TextAsset));
        // Starts from the built-in table shipped in Resources; a missing or unparsable asset gives
        // an empty start.
        Dictionary<string, int> result = null;
        if(res != null) {
            string raw = res.text;
            JSONClass json = JSON.Parse(raw) as JSONClass;
            if(json != null) {
                result = ParseAssetsLUT(json, true);
            }
        }
        if(result == null) {
            result = new Dictionary<string, int>();
        }
        
        // 2. Load assetsLut from last update
        string path = GetVersionsFilePath();
        
        // Merges the saved table over the built-in one. For a shared path the higher version wins,
        // and a tie goes to the saved one. Paths found in only one of the two are kept. If reading
        // or parsing the file fails, only the built-in table is returned.
        if(File.Exists(path)) {
            try {
                StreamReader streamReader = new StreamReader(path);
                string data = streamReader.ReadToEnd();
                streamReader.Close();
                
                JSONClass json = JSON.Parse(data) as JSONClass;
                if(json != null) {
                    Dictionary<string, int> resultFromFile = ParseAssetsLUT(json);
                    
                    Dictionary<string, int> mergeResult = new Dictionary<string, int>();
                
                    foreach(KeyValuePair<string, int> pair in resultFromFile) {
                        if(result.ContainsKey(pair.Key)) {
                            // get only greater id (maxVersion)
                            if(result[pair.Key] <= pair.Value) {
                                // file version is greater
                                mergeResult.Add(pair.Key, pair.Value);
                            } else {
                                // best version is the one from the lut
                                // the one from the server is deleted because it seems to be corrupt, there is no other explanation
                                string filePath = Application.persistentDataPath + "/" + pair.Key;

                                // When the built-in version is higher, the downloaded copy is
                                // deleted from persistentDataPath and the built-in version is
                                // recorded; for example, saved 2 and built-in 4 deletes the file
                                // and records 4.
                                if(IsInsideDataFolder(pair.Key) && File.Exists(filePath)) {
                                    File.Delete(filePath);
                                }

                                mergeResult.Add(pair.Key, result[pair.Key]);
                            }
                        } else {
                            // add
                            mergeResult.Add(pair.Key, pair.Value);
                        }
                    
                    }
                    
                    // add the ones that aren't in assetsLutFromServer
                    foreach(KeyValuePair<string, int> pair in result) {
                        if(!mergeResult.ContainsKey(pair.Key)) {
                            mergeResult.Add(pair.Key, pair.Value);
                        }
                    }
                    
                    return mergeResult;    
                }
            } catch(Exception e) {                
                Debug.Log(e.Message); 
                Debug.Log("Failed to open " + path);
            }
        }
        
        
        return result;    
    }
    
    /// <summary>
    /// Closes a run, both early from onUpdateData and at the end of DownloadAndSave. Because the
    /// table is saved only on success, the local versions stay unchanged after a failed run, so
    /// every file of that run, including the ones that did arrive, is queued again next time.
    /// </summary>
    static void EndDownload(bool thereWasAnError = false, EDownloadErrorType type = EDownloadErrorType.NONE) {
        InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.ASSETS_LUT, false);

        if(!thereWasAnError) {
            File.WriteAllText(GetVersionsFilePath(), lastResponse);
        }

        if(onDataUpdated != null) {
            onDataUpdated(thereWasAnError, type);
        }
    }

	/// <summary>
	/// Fraction of files done; maxToDownload 4 and numToDownload 1 give 0.75. Before any run, or
	/// with nothing queued, it is 0.
	/// </summary>
	public static float GetProgess() {
		if(maxToDownload > 0)
			return (float)(maxToDownload - numToDownload)/maxToDownload;
		return 0;
	}

	/// <summary>
	/// Bytes of the current file only, not of the whole run.
	/// </summary>
	public static int GetBytesDownloaded()
	{
		if (request != null)
			return request.bytesDownloaded;
		
		return 0;
	}

	/// <summary>
	/// Estimates the current file's size as bytes so far divided by progress; 500 bytes at 0.25
	/// gives 2000. It is zero until progress is above 0, which also avoids dividing by zero.
	/// </summary>
	public static float GetTotalBytesToDownload()
	{
		if (request != null && request.progress > 0.0f)
			return (float)request.bytesDownloaded / request.progress;

		return 0.0f;
	}

    /// <summary>
    /// Fetches each queued file from prefix + version + "/" + path; version 7 of rules/a.json is
    /// read from the prefix followed by 7/rules/a.json. Each file gets up to three tries. A failed
    /// file does not stop the others, but a disk-full result stops the whole run. EndDownload is
    /// called once at the end with the gathered outcome.
    /// </summary>
    static IEnumerator DownloadAndSave(Dictionary<string, int> files, string prefix) {

        numToDownload = files.Count;
        maxToDownload = files.Count;

        Debug_TrackFilesToUpdate(files, prefix);

        bool error = false;
        EDownloadErrorType errorType = EDownloadErrorType.NONE;
        string errorMsg = null;
        
        foreach(KeyValuePair<string, int> pair in files) {
            string fileURL = prefix + pair.Value + "/" + pair.Key;

            int attemps = 3;

            while(attemps > 0) {
                // Only the first try (attemps 3) asks for the .gz file, and the retries fetch the
                // plain file; the OSX player never asks for it.
                bool tryGZip = attemps > 2; // If it fails once then don't try gzip mode.
                if(Application.platform == RuntimePlatform.OSXPlayer) {
                    tryGZip = false;
                }

                if(tryGZip) {
                    request = new WWW(fileURL + ".gz");
                } else {
                    request = new WWW(fileURL);
                }

                // Yielding the request resumes the coroutine once the download has finished.
                yield return request;
                
                if(request.error == null) {
                    string path = Application.persistentDataPath + "/" + pair.Key;
                    
                    try {
                        // Create the folder in case it doesnt still exist.
                        string folder = Path.GetDirectoryName(path);
                        if(!Directory.Exists(folder)) {
                            Directory.CreateDirectory(folder);
                        }
                        
                        // Delete the file in case it still exists
                        if(File.Exists(path)) {
                            File.Delete(path);
                        }

                        // Save data
                        byte[] toSave = null;
                        if(tryGZip) {
                            toSave = MyUtils.UnZip(request.bytes);
                        } else {
                            toSave = request.bytes;
                        } 

                        errorMsg = null;
                        if(toSave != null) {
                            // Writes only when the free space reported by the platform covers the
                            // data. Otherwise the break leaves the retry loop, and the run stops
                            // after this file.
                            if(toSave.Length <= PlatformUtils.Instance.getFreeDataSpaceAvailable()) {
                                File.WriteAllBytes(path, toSave);
                            } else {

                                errorMsg = "Storage Full";
                                
                                error = true;
                                errorType = EDownloadErrorType.DISK_FULL;
                                break;
                            }
                        } else {
                            // A null result from UnZip counts as a failed try, so the next try
                            // fetches the plain file.
                            throw new Exception("UnZip failed");
                        }
                        
                        // Success leaves the loop before the decrement, so attemps stays at 3, 2
                        // or 1 for a success on the first, second or third try.
                        break; // No more attemps necessary

                    } catch(IOException ioException) {
                        errorMsg = ioException.Message;
                        if(errorMsg == null) {
                            errorMsg = "Exception catched";
                        }

                        Debug.LogError(ioException.Message);
                        // Only a failure on the last try marks the run as failed; earlier failures
                        // just retry.
                        if (attemps == 1) {
                            error = true;
                        }
                        // A disk-full code marks the error at once, though the remaining tries for
                        // this file still run.
                        if (IsDiskFull(ioException)) {
                            error = true;
                            errorType = EDownloadErrorType.DISK_FULL;
                        }

                    } catch(Exception e) {
                        errorMsg = e.Message;
                        if(errorMsg == null) {
                            errorMsg = "Exception catched";
                        }

                        Debug.LogError(e.Message);
                        if(attemps == 1) {
                            error = true;
                        }
                    }

                } else { 

                    errorMsg = request.error;
                    if(attemps == 1) {
                        error = true;
                    }

                    Debug.LogError("Error downloading File " +  prefix + pair.Value + "/" + pair.Key);
                }

                --attemps;
            }

            // Debug stuff
            if(attemps < 3 && attemps > 0) { // if finished successfully but needed 1 or 2 retries
                Debug_TrackSuccesUploadingFile(fileURL, 3-attemps);
                
            } else if (errorMsg != null && attemps <= 0) {
                Debug_TrackErrorUpdatingFile(fileURL, errorMsg, 3);
            }
            numToDownload--;
            // Other errors keep the loop going, so the remaining files still get their tries.
            if(error) {
                if(errorType == EDownloadErrorType.DISK_FULL)
                    break;
            }
        }

        request = null;
        EndDownload(error,errorType);
        
    }

    /// <summary>
    /// Takes the HRESULT of the exception and compares its low 16 bits with two fixed codes.
    /// </summary>
    private static bool IsDiskFull(Exception ex) {
        Debug.Log("IS DISK FULL: " + System.Runtime.InteropServices.Marshal.GetHRForException(ex));
        int num = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & 0xFFFF;
        return num == 0x27 || num == 0x70;
    }

    /// <summary>
    /// Resolves both paths fully and checks that the data path is a prefix of the file's path. The
    /// added trailing separator stops a sibling folder whose name only starts with the data
    /// folder's name from matching. Paths that can't be resolved count as outside.
    /// </summary>
    private static bool IsInsideDataFolder(string relativePath) {
        try {
            string baseFull = Path.GetFullPath(Application.persistentDataPath);
            if(!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(Application.persistentDataPath + "/" + relativePath);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        } catch(Exception) {
            return false;
        }
    }

    /// <summary>
    /// Builds the URL of a path's server version in the same form DownloadAndSave uses. It returns
    /// null before any table is parsed or when the path is not listed.
    /// </summary>
    public static string ObtainAssetURL(string pathAndFilename)
    {
        if (assetsLUT != null && assetsLUT.ContainsKey(pathAndFilename))
            return lastServerPrefix + assetsLUT[pathAndFilename] + "/" + pathAndFilename;
        
        return null;
    }

    // Debug tools ==============
    

    private struct DebugData
    {
        string key;
        Dictionary<string, string> data;

        public void Setup(string key, Dictionary<string, string> data)
        {
            this.key = key;
            this.data = data;
        }

        public string Key
        {
            get
            {
                return key;
            }
        }

        public Dictionary<string, string> Data
        {
            get
            {
                return data;
            }
        }

    };

    /// <summary>
    /// Events gathered during runs; they stay in memory until Debug_Report sends and clears them.
    /// </summary>
    private static List<DebugData> debugDatas;    

    private static void Debug_AddData(string key, Dictionary<string, string> data)
    {
        if(debugDatas == null)
        {
            debugDatas = new List<DebugData>();
        }

        DebugData debugData = new DebugData();
        debugData.Setup(key, data);
        
        debugDatas.Add(debugData);
    }

    /// <summary>
    /// Records the prefix and the queued files as one string of "version/path, " items; version 7
    /// of rules/a.json adds "7/rules/a.json, ".
    /// </summary>
    private static void Debug_TrackFilesToUpdate(Dictionary<string, int> files, string prefix) {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["prefix"] = prefix;

        string temp;
        string filesString = string.Empty;


        foreach(KeyValuePair<string, int> pair in files) {
            
            temp = pair.Value + "/" + pair.Key;

            filesString += temp + ", ";
        }
        data["filesToUpdate"] = filesString;

        Debug_AddData("assetsLUT_FILES_TO_UPDATE", data);
    }

    private static void Debug_TrackErrorUpdatingFile(string fileURL, string errorMsg, int attempsAmount) {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["fileURL"] = fileURL;
        data["error"] = errorMsg;
        data["attemps"] = "" + attempsAmount;

        Debug_AddData("assetsLUT_ERROR_UPDATING_FILE", data);
    }

    private static void Debug_TrackSuccesUploadingFile(string fileURL, int attempsAmount) {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["fileURL"] = fileURL;
        data["attemps"] = "" + attempsAmount;

        Debug_AddData("assetsLUT_RETRIES_UPDATING_FILE", data);
    }

    /// <summary>
    /// Sends every gathered event through RequestNetwork.DebugAction in the order recorded, then
    /// drops the list; with no events it does nothing.
    /// </summary>
    public static void Debug_Report()
    {
        if(debugDatas != null)
        {
            RequestNetwork rn = InstanceManager.RequestNetwork;

            for(int i = 0, count = debugDatas.Count; i < count; ++i)
            {
                rn.DebugAction(debugDatas[i].Key, debugDatas[i].Data);
            }
            
            debugDatas = null;
        }
        
    }
    
}
