/*
 * Loads a two-column list step: two value ids, column headings with units, a prompt, and a list of
 * numbers in JSON order.
 */
using System.Collections.Generic;
using SimpleJSON;
using Assets.Scripts.Utilities;

public class ListStep : Step {

    public static readonly string TYPE = "list";

    public string valueIdA;
    public string valueIdB;
    public string prompt;
    public string columnA;
    public string columnB;
    public string unitsA;
    public string unitsB;
    public List<double> values;

    public ListStep(JSONNode jsonObject, Assets.Scripts.Utilities.IStringProvider stringProvider) {
        values = new List<double>();

        valueIdA = jsonObject["value_id_a"].Value;
        valueIdB = jsonObject["value_id_b"].Value;
        prompt = jsonObject["prompt"].Value;
        columnA = jsonObject["columnA"].Value;
        columnB = jsonObject["columnB"].Value;
        unitsA = jsonObject["unitsA"].Value;
        unitsB = jsonObject["unitsB"].Value;

        // The prompt and both column headings are localized; the unit labels are kept as written.
        stringProvider.LocalizeString(ref prompt);
        stringProvider.LocalizeString(ref columnA);
        stringProvider.LocalizeString(ref columnB);

        // Entries are added in JSON order, one number per array element, read through AsDouble.
        JSONArray valuesArray = jsonObject["values"].AsArray;
        for (int i=0; i < valuesArray.Count; i++) {
            values.Add(valuesArray[i].AsDouble);
        }
    }

    public string GetType() {
        return TYPE;
    }

}
