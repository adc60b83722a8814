/*
 * Holds one text label whose position is an expression string and whose text can be a format
 * string filled from evaluated expressions.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DimensionText
{
    public string format;
    public string text;
    public List<string> valueStrings;
    public List<double> values;

    public string positionString;
    public Vector3 position;

    public DimensionText(JSONNode jsonObject)
    {
        valueStrings = new List<string>();
        values = new List<double>();

        text = jsonObject["text"].Value;
        positionString = jsonObject["position"].Value;
        position = new Vector3();

        // When "values" is present, the loaded text becomes the format and each entry becomes an
        // expression to evaluate. Otherwise format stays null and the text is used as loaded.
        if (jsonObject["values"] != null)
        {
            format = text;
            JSONArray vals = jsonObject["values"].AsArray;
            for (int i = 0; i < vals.Count; i++)
            {
                valueStrings.Add(vals[i].Value);
            }
        }
    }
}
