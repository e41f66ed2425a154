/*
 * Keeps per-user experiment state in a static map keyed by experiment name, syncs it with a server
 * and persists it to a local file. syncToServer sends a "fetch" request, and respHandler handles
 * the replies. A "sync" reply carries the game's experiment definitions in a ';'-separated
 * encoding and the user's allocations in a ','-separated one. These are merged into the map with
 * this priority: server allocation, same-version local allocation, negative-version local
 * allocation, then a fresh draw. Changed state is pushed back with UpdateUserObject and written
 * with Save, and Load restores the map from the file. GetChosenVariant is the read path and gives
 * 0 for unknown or unavailable experiments.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Serialized to a local file which stores the experiments state for the current usre.
/// 1. Initial sync to get a basic list of the experiments and their availability for the current user. - This works even when the local file is missing.
/// 2. Call to the experiment object to check the allocation of a particular experiment. Works as soon as the initial sync is done. Will return 0 if the data
///    required to put the user into the experiment is missing.
/// 
/// </summary>
public static class ExperimentWrapper {

    /// <summary>
    /// Keyed by name alone, so only one version of an experiment is held, and storing a new version
    /// replaces the old one.
    /// </summary>
    static Dictionary<string, Experiment> experimentsMap = new Dictionary<string, Experiment>();
    /// <summary>
    /// lastUpdate is the server's value, echoed back in each fetch request. When it is 0, the next
    /// sync reply is treated as the first since launch or Reset.
    /// </summary>
    static long lastUpdate = 0;
    static long userExpUpdate = 0;
    static long lastUserExperimentsSync = 0;
    /// <summary>
    /// RefId of the user whose allocations the map last reflected; respHandler compares against it
    /// to decide whether a sync changed anything.
    /// </summary>
    static string lastSyncedUser = string.Empty;
    static long lastSyncStart = 0;
     

	/// <summary>
	/// Allocation records queued by SaveExpAllocationForTracking.
	/// </summary>
	static List<JSONObject> expAllocations = new List<JSONObject>();

    /// <summary>
    /// Uses the same encoding that DecodeGameExpData parses for the server's list.
    /// PerformHardCodedAllocations reads it, and takes the second string on iOS players.
    /// </summary>
    private static string hardCodedExps = "content_experiment:-2:1:1:1:[0.5,0.5];layout_experiment:-2:2:1:1:[0,0.01,0.99];pricing_experiment:-1:3:1:1:[0.5,0.5]";
    private static string hardCodedExpsIos = "content_experiment:-2:1:1:1:[0.5,0.5];layout_experiment:-2:2:1:1:[0,0.01,0.99];pricing_experiment:-1:3:1:1:[0.5,0.5]";
    /// <summary>
    /// Set on the first run, so the built-in definitions are allocated at most once per process.
    /// </summary>
    private static bool hardCodedAllocationsDone = false;

    /// <summary>
    /// Base payload for both fetch and update requests: the tracking client id, plus whatever
    /// User.GetUserInfo adds to the object.
    /// </summary>
    public static JSONObject GetExperimentObject()   {
        JSONObject dataObj = new JSONObject();

		dataObj.AddField("cli", Util.GetTrackingClient() + "");
        User.GetUserInfo(dataObj);
        return dataObj;
    }

    /// <summary>
    /// This method should be used to sync experiment data from the server - both the list of experiments and the status of the user in these experiments
    /// </summary>
    /// <param name="forceSync"> If true - this will not do the recency checks, and sync to server anyway. Should be true only for the call after signup or login.</param>
    public static void syncToServer(bool forceSync) {
        // The recency check uses lastSyncStart and a threshold of 300. forceSync sends even when
        // that check fails, and both branches send the same request and stamp lastSyncStart.
        bool shouldSync = Util.passesBasicSyncChecks(lastSyncStart, 300);
        long currentTimestamp = Util.GetCurrentTimestamp();

        JSONObject expJson = GetExperimentObject();
	    expJson.AddField("lastUpdate", lastUpdate + "");
        expJson.AddField("userExpUpdate", userExpUpdate + "");

        JSONObject obj = new JSONObject();
        obj.AddField("d", expJson);
       	obj.AddField("c", "exp");

	 	Connection conn = Connection.Conn;
		if (shouldSync)  {
	   	    lastSyncStart = currentTimestamp;
            obj.AddField("a", "fetch");
   	        conn.SendRequest("https://api.example:13010/rest", obj);
        }
		else if (forceSync) {
		    lastSyncStart = currentTimestamp;
		    obj.AddField("a", "fetch");
   	        conn.SendRequest("https://api.example:13010/rest", obj);
		}
  	}

    public static void respHandler(string dataStr)  {
		JSONObject serverResponse = new JSONObject(dataStr, -2, false, false);
        string action = serverResponse.GetField("a").str;
        bool requestSuccess = serverResponse.GetField("s").b;

        if (action == "sync")  {
            if (!requestSuccess) {
				return;
            }

			// Captured before lastUpdate is overwritten, so the check near the end can tell
			// whether this is the first sync since launch or Reset.
			long localLastUpdate = lastUpdate;

            JSONObject dataJson = serverResponse.GetField("d");

			// A reply whose refid differs from the current user's RefId is dropped, so a reply
			// meant for an earlier login cannot overwrite the current user's allocations.
			string refId = dataJson.GetField("refid").str;
            if (refId != User.RefId) {
                Debug.Log("Response received for an old request, rejecting");
			    return;
            }

            lastUpdate = Convert.ToInt32(dataJson.GetField("lastUpdate").str);
            userExpUpdate = Util.GetCurrentTimestamp();

            // Backslashes are stripped before userExp is parsed as JSON.
            string userExp = dataJson.GetField("userExp").str.Replace("\\", string.Empty);
            JSONObject userExpObject = new JSONObject(userExp, -2, false, false);

            string userExpRefId = userExpObject.GetField("RefId").str;

            JSONObject oldAllocations = new JSONObject();
            // The user's allocations arrive as "name:version:variant" entries, for example
            // "exp_a:3:1,exp_b:2:0", which DecodeUserExpData splits into objects holding string
            // values.
            List<JSONObject> serverAllocations = DecodeUserExpData(userExpObject.GetField("Experiment").str);

            for (int i = 0; i < serverAllocations.Count; i++) {
                JSONObject temp = serverAllocations[i];
                if (temp.HasField("expName") && temp.HasField("version")) {
                    // The key joins name and version, for example "exp_a_3", so an allocation for
                    // an older version is not applied to a new one.
                    string expKey = temp.GetField("expName").str + "_" + temp.GetField("version").str;
                    oldAllocations.AddField(expKey, Convert.ToInt32(temp.GetField("chosenVariant").str));
                }
            }

            List<JSONObject> gameExp = DecodeGameExpData(dataJson.GetField("exp").str);
            bool saveAllocationInfo = false;

            List<string> expFoundInServer = new List<string>();

            for (int i = 0; i < gameExp.Count; i++) {
                Experiment exp = new Experiment();
                exp.initWithExp(gameExp[i]);

                string expName = exp.ExpName;
                int version = exp.Version;
                int gaDim = exp.GaDim;

                expFoundInServer.Add(expName);

                bool shouldSaveAllocation = false;

                string expKey = expName + "_" + Convert.ToString(version);

                // GetExperiment returns null for an experiment whose switches block this platform,
                // so Cases 2 and 3 never reuse the local allocation of a switched-off experiment.
                Experiment oldExp = GetExperiment(expName);

                int chosenVariant;

                // Case 1: User was in an experiment, after sync allocation will be in the response - use that allocation
                if (oldAllocations.HasField(expKey)) {
                    // The allocation already lives on the server, so it is not queued for
                    // tracking.
                    chosenVariant = exp.assignVariant((int)oldAllocations.GetField(expKey).i);
                } else if (oldExp != null && oldExp.Version == version) {
                    // Case 2: If the server did not return the allocation, and the client already has an allocation for the user - use that
                    chosenVariant = exp.assignVariant(oldExp.getChosenVariant());
                    shouldSaveAllocation = true;
                } else if (oldExp != null && version < 0)  {
                    // Case 3: version was set to negative value on the server, use local allocation and save to file but don't transmit as ga data.
                    chosenVariant = oldExp.getChosenVariant();
                    exp = oldExp; // Will ignore the createExperiment allocation result, pass through to end of method and store this in the real dict
                } else {
                    // Case 4: No local/cloud allocation is available, create local allocation - either someone is new or this is a new experiment.
                    chosenVariant = exp.allocateVariant();
                    shouldSaveAllocation = true;
                }

                if (shouldSaveAllocation) {
                    SaveExpAllocationForTracking(expName, version, chosenVariant, gaDim);
                }

                // Stays true unless all of these hold: the reply is for the last synced user, the
                // map already has this experiment at the same version, and the server already
                // returned its allocation key. A new user therefore always counts as a change.
                bool stateChanged = true;

                if (userExpRefId == lastSyncedUser) {
                    if (experimentsMap.ContainsKey(expName)) {
                        int oldVersion = experimentsMap[expName].Version;
                        if (oldVersion == version) {
                            stateChanged = false;
                        }

                        if (!oldAllocations.HasField(expKey)) {
                            Debug.Log("not found key " + expKey);
                            stateChanged = true;
                        }
                    }
                }
                // One changed experiment is enough to trigger the push below.
                saveAllocationInfo = saveAllocationInfo || stateChanged;

                // Stored in every case; in Case 3 this is the old object itself.
                experimentsMap[expName] = exp;
            }

            List<string> expTorRemove = new List<string>();
            List<string> expToRemove2 = new List<string>();

            foreach (KeyValuePair<string, Experiment> entry in experimentsMap)  {
                expTorRemove.Add(entry.Key);
                expToRemove2.Add(entry.Key);
            }

            foreach (string tempKey in expToRemove2)  {
                if (!expFoundInServer.Contains(tempKey))  {
                    expTorRemove.Remove(tempKey);
                }
            }

            // Only sends the ga data to server when needed.
            if (saveAllocationInfo) {
				TrackExpAllocation();
                // Passing true skips the recency check, so the merged allocations are sent right
                // away.
                UpdateUserObject(true);
            } 
			
            // Start by saving the user info on client itself, after server syncs stuff - so now we reset this to tell something has been synced.
            lastSyncedUser = User.RefId;
            // Save writes lastSyncedUser, so it is set first to be included in the file.
            Save();

            // Do this only for the initial sync of data after game launch. If not due to external events
            if (localLastUpdate == 0) {
                User.syncsDone++;
                User.TriggerNextSync();
            }
        } else if (action == "update")  {
            // The "update" reply stamps the time again and persists it, so UpdateUserObject's
            // recency check counts from the server's confirmation.
            lastUserExperimentsSync = Util.GetCurrentTimestamp();
			
            Save();
		} else if (action == "no_update") {
		}
    }

    /// <summary>
    /// Draws new allocations from the built-in definitions only for experiments that are missing,
    /// unavailable or at another version. Existing allocations are kept.
    /// </summary>
    private static void PerformHardCodedAllocations()  {
        if (hardCodedAllocationsDone) {
            return;
        }

        hardCodedAllocationsDone = true;
        string gameExperimentsString = hardCodedExps;
        
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            gameExperimentsString = hardCodedExpsIos;
        }

        List<JSONObject> gameExp = DecodeGameExpData(gameExperimentsString);
        List<string> expFoundInServer = new List<string>();

        for (int i = 0; i < gameExp.Count; i++)  {
            Experiment exp = new Experiment();
            exp.initWithExp(gameExp[i]);

            string expName = exp.ExpName;
            int version = exp.Version;
            int gaDim = exp.GaDim;

            expFoundInServer.Add(expName);

            Experiment oldExp = GetExperiment(expName);
            if (oldExp == null || oldExp.Version != version)  {
                int chosenVariant = exp.allocateVariant();
                experimentsMap[expName] = exp;
                SaveExpAllocationForTracking(expName, version, chosenVariant, gaDim);
            }
        }

        TrackExpAllocation();
        Save();
    }

    public static void UpdateUserObject(bool forceUpdate)  {
        Debug.Log("**updating user object");
        
		// Without a user RefId nothing is sent.
		if (User.RefId == string.Empty || User.RefId == null) {
            return;
        }
		
        long currentTimestamp = Util.GetCurrentTimestamp();
        bool shouldUpdate = Util.passesBasicSyncChecks(lastUserExperimentsSync, 300);
		
            if (forceUpdate || shouldUpdate)  {
                JSONObject obj = GetExperimentObject();
                // Encodes the whole map. An empty map encodes as null.
                obj.AddField("userExp", EncodeUserExpData(experimentsMap));

  		JSONObject dataObj = new JSONObject();
    		dataObj.AddField("d", obj);
    		dataObj.AddField("a", "update");
    		dataObj.AddField("c", "exp");
                lastUserExperimentsSync = Util.GetCurrentTimestamp();

		Connection conn = Connection.Conn;
		conn.SendRequest("https://api.example:13010/rest", dataObj);
            }
    }

    /// <summary>
    /// Clears only the timestamps. The map and lastSyncedUser stay, and the next sync reply again
    /// counts as the first since launch.
    /// </summary>
    public static void Reset() {
        lastUpdate = 0;
        userExpUpdate = 0;
        lastUserExperimentsSync = 0;
        lastSyncStart = 0;
    }

    private static string FILENAME = "expinfo.dat";

	//Loads data from file
	public static bool Load() {
        // A non-null result from Util.LoadFromFile means saved data exists. The JSONObject is then
        // deserialized from the file of the same name under persistentDataPath.
        object dataObj = Util.LoadFromFile(FILENAME);
        if (dataObj != null) {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream fl = File.Open (Application.persistentDataPath + "/" + FILENAME, FileMode.Open);
            JSONObject expObj;
            try {
                expObj = (JSONObject) bf.Deserialize(fl);
            } finally {
                fl.Close();
            }

            Debug.Log("loading experiments data");

            JSONObject dataArr = expObj.GetField("arr");
            string tempExpName = string.Empty;
            
            if (dataArr.list != null) {
                foreach (JSONObject tempObj in dataArr.list) {
                    Experiment tempExp = new Experiment();
                    tempExp.initWithExp(tempObj);

                    tempExpName = tempExp.ExpName;
                    // Entries already in the map win over the file, so loading after a sync does
                    // not overwrite newer data.
                    if (!experimentsMap.ContainsKey(tempExpName)) {
                        experimentsMap[tempExpName] = tempExp;
                    }
                }
            }

            Debug.Log("expmap" + experimentsMap.Keys);

            lastUserExperimentsSync = expObj.GetField("lastUserExperimentsSync").i;
            lastSyncedUser = expObj.GetField("lastSyncedUser").str;
            lastUpdate = expObj.GetField("lastUpdate").i;

            return true;
        }

        return false;
    }

	//Saves data
    private static void Save() {
        // Writes each experiment's toJson under "arr", together with the sync markers that Load
        // reads back.
        JSONObject expObj = new JSONObject();
        JSONObject arr = new JSONObject();

        foreach (KeyValuePair<string, Experiment> entry in experimentsMap) {
            arr.Add(experimentsMap[entry.Key].toJson());
        }

        expObj.AddField("arr", arr);
        expObj.AddField("lastUpdate", lastUpdate);
        expObj.AddField("userExpUpdate", userExpUpdate);
        expObj.AddField("lastSyncedUser", lastSyncedUser);
        expObj.AddField("lastUserExperimentsSync", lastUserExperimentsSync);

        Util.WriteToFile(FILENAME, expObj);
    }

    /// <summary>
    /// Returns null both for unknown names and for experiments that checkAllowed rejects on this
    /// platform.
    /// </summary>
    public static Experiment GetExperiment(string expName) {
        if (experimentsMap.ContainsKey(expName)) {
            Experiment value = experimentsMap[expName];
            if (value.isAvailable()) {
                return value;
            } else {
                return null;
            }
            
        } else {
            return null;
        }
    }

    public static void SaveExpAllocationForTracking(string expName, int version, int chosenVariant, int gaDim) {
        JSONObject tempObj = new JSONObject();
        tempObj.AddField("name", expName);
        tempObj.AddField("version", version);
        tempObj.AddField("variant", chosenVariant);
        tempObj.AddField("gaDim", gaDim);

        expAllocations.Add(tempObj);
    }

    public static void TrackExpAllocation() {
    }

    /// <summary>
    /// Falls back to 0 when GetExperiment returns null.
    /// </summary>
    public static int GetChosenVariant(string expName) {
        Experiment tempExp = GetExperiment(expName);
        int chosenVariant = 0;

        if (tempExp != null) {
            chosenVariant = tempExp.getChosenVariant();
        }

        return chosenVariant;
	}
	
    /// <summary>
    /// A null or empty input gives an empty list. Empty segments, such as one left by a trailing
    /// comma, are skipped. Values stay as strings, and respHandler converts them.
    /// </summary>
    private static List<JSONObject> DecodeUserExpData(string encodedStr) {
        List<JSONObject> returnValue = new List<JSONObject>();

        if (encodedStr == string.Empty || encodedStr == null) {
            return returnValue;
        }

        string[] allocations = encodedStr.Split(',');
        foreach (string tempString in allocations) {
            if (tempString.Equals(string.Empty))  {
                continue;
            }

            string[] expParams = tempString.Split(':');
            JSONObject tempObj = new JSONObject();
            tempObj.AddField("expName", expParams[0]);
            tempObj.AddField("version", expParams[1]);
            tempObj.AddField("chosenVariant", expParams[2]);
            returnValue.Add(tempObj);
        }

        return returnValue;
    }

    /// <summary>
    /// The inverse of DecodeUserExpData. It uses getChosenVariant, so experiments not allowed on
    /// this platform are encoded with variant 0.
    /// </summary>
    private static string EncodeUserExpData(Dictionary<string, Experiment> obj)  {
        string encodedStr = null; 

        foreach (KeyValuePair<string, Experiment> entry in obj) {
            Experiment tempExp = entry.Value;
            string tempString = tempExp.ExpName + ":" + Convert.ToString(tempExp.Version) + ":" + Convert.ToString(tempExp.getChosenVariant());

            if (encodedStr == null) {
                encodedStr = tempString;
            } else {
                encodedStr = encodedStr + "," + tempString;
            }
        }

        return encodedStr;
	}

    /// <summary>
    /// Each ';'-separated entry is name:version:gaDim:androidSwitch:iosSwitch:[p0,p1,...].
    /// Substring drops the first and last characters, the brackets, and each variant is named by
    /// its index. Example: "exp_a:2:5:1:0:[0.2,0.8]" gives version 2, gaDim 5, Android on, iOS off,
    /// and variants 0 (0.2) and 1 (0.8).
    /// </summary>
    private static List<JSONObject> DecodeGameExpData(string encoding) {
        List<JSONObject> returnValue = new List<JSONObject>();

        string[] expStrings = encoding.Split(';');

        foreach (string expString in expStrings)  {
            if (expString == string.Empty) {
                continue;
            }

            string[] expParameters = expString.Split(':');
            JSONObject tempObj = new JSONObject();

            tempObj.AddField("expName", expParameters[0]);
            tempObj.AddField("version", Convert.ToInt32(expParameters[1]));
            tempObj.AddField("gaDim", Convert.ToInt32(expParameters[2]));
            tempObj.AddField("androidSwitch", Convert.ToInt32(expParameters[3]));
            tempObj.AddField("iosSwitch", Convert.ToInt32(expParameters[4]));

            string[] variantProbs = expParameters[5].Substring(1, expParameters[5].Length - 2).Split(',');

            JSONObject[] variantList = new JSONObject[variantProbs.Length];

            for (int j = 0; j < variantProbs.Length; j++) {
                JSONObject tempVariantObj = new JSONObject();
                tempVariantObj.AddField("name", j);
                tempVariantObj.AddField("prob", (float) Convert.ToDouble(variantProbs[j]));

                variantList[j] = tempVariantObj;
            }
            tempObj.AddField("variant", new JSONObject(variantList));
            returnValue.Add(tempObj);
        }

        return returnValue;
    }
}
