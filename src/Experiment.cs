/*
 * Holds one experiment's definition and one user's allocation in it: a name, a version, a
 * dimension number, a switch per platform and a list of variants with probabilities. initWithExp
 * fills an instance from a JSON object, and toJson writes the same keys back, so a saved
 * experiment can be rebuilt by passing toJson's output to initWithExp. allocateVariant draws a
 * variant by cumulative probability and sends a tracking counter. assignVariant sets a known
 * allocation without drawing. The platform switches and a negative version decide whether
 * allocating and reading the chosen variant are allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Experiment  {
    string expName = string.Empty;
    private int version = 0;
    private int gaDim = -1;
    private int chosenVariant = 0;
    private List<Variant> variants;
	
	//Switching variables
	private int iosSwitch = 1;
    private int androidSwitch = 1;
	
	static System.Random rand = new System.Random();

	public Experiment()  {
        expName = string.Empty;
        version = 0;
        gaDim = -1;
        chosenVariant = 0;
        
		iosSwitch = 1;
        androidSwitch = 1;
		
		variants = new List<Variant>();
    }
	
   public string ExpName{
       get {
           return expName;
       }
       set {
           expName = value;
       }
   }
   
   public int Version {
       get {
           return version;
       }
       set {
           version = value;
       }
   }
   
   public int GaDim {
       get {
           return gaDim;
       }
       set {
           gaDim = value;
       }
   }
   
   public int IosSwitch {
       get {
           return iosSwitch;
       }
       set {
           iosSwitch = value;
       }
   }
   
   public int AndroidSwitch {
       get {
           return androidSwitch;
       }
       set {
           androidSwitch = value;
       }
   }
   
   public bool isAvailable() {
        return checkAllowed();
   }

    /// <summary>
    /// A negative version makes the experiment allowed on every platform, whatever the switches
    /// say. Otherwise, on an Android or iOS player the matching switch must be exactly 1, and any
    /// other platform passes. Example: version 3 with androidSwitch 0 on Android returns false.
    /// </summary>
    private bool checkAllowed() {
        bool returnValue = true;
        
		if (version < 0)  {
            return true;
        }
        if (Application.platform == RuntimePlatform.Android && androidSwitch != 1) {
            returnValue = false;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer && iosSwitch != 1)  {
            returnValue = false;
        }
		
        return returnValue;
    }
	
	/// <summary>
	/// The keys expName, version, variant and gaDim are read without checks. chosenVariant defaults
	/// to 0, and both switches default to 1 when absent. The variant list is replaced, not appended
	/// to, so initialising again drops earlier variants.
	/// </summary>
	public void initWithExp(JSONObject experimentJson) {
    	expName = experimentJson.GetField("expName").str;
    	version = (int) experimentJson.GetField("version").i;
    	
    	variants = new List<Variant>();

    	List<JSONObject> variantsJson = experimentJson.GetField("variant").list;
    
      	for (int i = 0; i < variantsJson.Count; i++)   {
        	Variant temp = new Variant();
        	temp.init(variantsJson[i]);
        	variants.Add(temp);
      	}

      	chosenVariant = 0;

      	if (experimentJson.HasField("chosenVariant")) {
            chosenVariant = (int) experimentJson.GetField("chosenVariant").i;   
        }

      	gaDim = (int) experimentJson.GetField("gaDim").i;
	  
      	if (experimentJson.HasField("androidSwitch")) {
			androidSwitch = (int) experimentJson.GetField("androidSwitch").i;
        } else {
          	androidSwitch = 1;
        }

      	if (experimentJson.HasField("iosSwitch")) {
            iosSwitch = (int) experimentJson.GetField("iosSwitch").i;
        } else {
          	iosSwitch = 1;
        }
  	}

    /// <summary>
    /// Returns 0, the control value, whenever checkAllowed fails, even if an allocation is stored.
    /// </summary>
    public int getChosenVariant()  {
        if (!checkAllowed())  {
            return 0;
        }

        if (chosenVariant == 0)  {
            return 0;
        }
		else  {
			return chosenVariant;
		}
    }

    /// <summary>
    /// The keys match the ones initWithExp reads, including chosenVariant and both switches, so a
    /// round trip keeps the allocation.
    /// </summary>
    public JSONObject toJson() {
        JSONObject returnValue = new JSONObject();
      
	  	returnValue.AddField("expName", expName); 
      	returnValue.AddField("version", version);
      
	  	JSONObject[] variantsJson = new JSONObject[variants.Count];
      
	  	int i;  
	  	for (i = 0; i < variants.Count; i++)  {
            variantsJson[i] = variants[i].toJson();
        }
      
	  	JSONObject variantsJsonObj = new JSONObject(variantsJson);
      	returnValue.AddField("variant", variantsJsonObj);

      	returnValue.AddField("chosenVariant", chosenVariant);   	  
      	returnValue.AddField("gaDim", gaDim);
      	returnValue.AddField("androidSwitch", androidSwitch);
      	returnValue.AddField("iosSwitch", iosSwitch);

      	return returnValue;
    }

    public int allocateVariant()  {
        // Client must not allocate for users that are not available for the experiment
        bool isAvailable = checkAllowed();
        if (!isAvailable)  {
            return 0;
        }
        
        // To select a variant, from one generator shared by all experiments (generators made
        // in quick succession would share a time-based seed)
        
        float total = 0.0F;
        int i = 0;
        // The draw walks cumulative totals. With probabilities [0, 0.01, 0.99] and a draw of 0.5,
        // the totals go 0, then 0.01, then 1.0, and the loop stops at i = 2. If the probabilities
        // sum below 1, for example [0.5, 0.3] with a draw of 0.9, the loop runs out and i equals
        // Count.
        float randomFloat = (float) rand.NextDouble();

        for (i = 0; i < variants.Count; i++)  {
            total += variants[i].Prob;
            if (randomFloat < total) {
                break;
            }
        }

        bool wasSelected = (i != variants.Count);

        // A draw past every cumulative total falls back to variant 0.
        if (!wasSelected) {
            chosenVariant = 0;
        }
		else  {
            // The variant's Name value is stored, not the loop index.
            chosenVariant = variants[i].Name;
        }
		
		string var = "control";
		
		// Values 0 to 3 map to tracking labels, and any other value is labelled "default".
		switch(chosenVariant) {
			case 0:
				var = "control";
			break;
			case 1:
				var = "var1";
				break;
			case 2:
				var = "var2";
				break;
			case 3:
				var = "var3";
				break;
			default:
				var = "default";
				break;
		}

        // A counter is sent on every allocation that passes checkAllowed, carrying the version as
        // a string.
        Track.TrackCounter("experiment", expName, version + "", var + "", "", "", "", "", "");
        return chosenVariant;
    }

    /// <summary>
    /// Skips the availability check and returns its argument, so a caller can assign and keep the
    /// value in one expression.
    /// </summary>
    public int assignVariant(int variant) {
        chosenVariant = variant;
        return variant;
    }
}
