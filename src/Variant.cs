/// <summary>
/// One variant of an experiment: its number and the chance that a user is allocated to it.
/// Read from and written to {"name": int, "prob": float}.
/// </summary>
public class Variant {
    private int name = 0;
    private float prob = 0.0F;

    public int Name {
        get {
            return name;
        }
    }

    public float Prob {
        get {
            return prob;
        }
    }

    public void init(JSONObject variantJson) {
        name = (int) variantJson.GetField("name").i;
        prob = variantJson.GetField("prob").f;
    }

    public JSONObject toJson() {
        JSONObject returnValue = new JSONObject();
        returnValue.AddField("name", name);
        returnValue.AddField("prob", prob);
        return returnValue;
    }
}
