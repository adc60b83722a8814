/*
 * Loads a dimension overlay step from JSON: conversions, arrows, drill holes, text labels, side
 * corrections and a korpus description. Positions that depend on input are kept as comma-separated
 * expression strings at load. resolveInputValues turns them into vectors, so it must run before
 * any resolved field is read. Conversions run first and write their results into the shared input
 * dictionary, so every later expression can refer to them by name.
 */
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using Assets.Scripts.Utilities;

public class DimensionOverlayStep : Step
{
    public static readonly string TYPE = "dimension_overlay";

    public string description;
    public double objectWidth;

    public List<DimensionArrow> arrows;
    public List<DrillHole> drillHoles;
    public List<DimensionText> text;

    public Vector3 leftCorrection;
    public Vector3 rightCorrection;

    public Vector3 korpusFront;
    public Vector3 korpusTop;
    public double korpusDepth;
    public double korpusTopThickness;

    /// <summary>
    /// A single evaluator shared by every expression this step resolves.
    /// </summary>
    private Equation equation;
    private List<Conversion> conversions;

    /// <summary>
    /// Raw expression strings that resolveInputValues turns into korpusFront, korpusTop and
    /// korpusTopThickness.
    /// </summary>
    private string korpusFrontString;
    private string korpusTopString;
    private string korpusTopThicknessString;


    public DimensionOverlayStep(JSONNode jsonObject, IStringProvider stringProvider)
    {
        equation = new Equation();
        conversions = new List<Conversion>();
        arrows = new List<DimensionArrow>();
        drillHoles = new List<DrillHole>();
        text = new List<DimensionText>();

        description = jsonObject["description"].Value;
        objectWidth = jsonObject["width"].AsDouble;
        korpusTopThicknessString = jsonObject["korpus_top_thickness"].Value;
        // Only the description goes through the string provider; label text is kept as loaded.
        stringProvider.LocalizeString(ref description);

        // The order of conversions in the JSON matters, because resolveInputValues applies them in
        // list order.
        JSONArray convArray = jsonObject["conversions"].AsArray;
        for (int i = 0; i < convArray.Count; i++)
        {
            JSONNode node = convArray[i];
            conversions.Add(new Conversion(node));
        }

        JSONArray arrowsArray = jsonObject["arrows"].AsArray;
        for (int i = 0; i < arrowsArray.Count; i++)
        {
            JSONNode node = arrowsArray[i];
            arrows.Add(new DimensionArrow(node));
        }

        JSONArray drillHolesArray = jsonObject["drill_holes"].AsArray;
        for (int i = 0; i < drillHolesArray.Count; i++)
        {
            JSONNode node = drillHolesArray[i];
            drillHoles.Add(new DrillHole(node));
        }

        JSONArray textArray = jsonObject["text"].AsArray;
        for (int i = 0; i < textArray.Count; i++)
        {
            JSONNode node = textArray[i];
            text.Add(new DimensionText(node));
        }

        string leftCorr = jsonObject["left_corrections"].Value;
        string rightCorr = jsonObject["right_corrections"].Value;
        // These must be numeric triples such as "0.5,0,-1". A missing or malformed value throws
        // and stops the step from loading.
        leftCorrection = parseVector_Simple(leftCorr);
        rightCorrection = parseVector_Simple(rightCorr);

        JSONNode korpusNode = jsonObject["korpus"];
        korpusFrontString = korpusNode["front"].Value;
        korpusTopString = korpusNode["top"].Value;
        // Depth is read as a plain number, while front and top are expressions resolved later.
        korpusDepth = korpusNode["depth"].AsDouble;
    }

    public string GetType()
    {
        return TYPE;
    }

    /// <summary>
    /// Changes the caller's dictionary. Each conversion result is stored under its name as an
    /// invariant-culture string, replacing any existing entry, so a conversion sees the results of
    /// those listed before it.
    /// </summary>
    public void resolveInputValues(Dictionary<string, string> inputValues)
    {
        foreach (Conversion convert in conversions)
        {
            string key = convert.name;
            var value = convert.Convert(inputValues);
            inputValues[key] = value.ToString(CultureInfo.InvariantCulture);
        }
        
        foreach (DimensionArrow arrow in arrows)
        {
            arrow.pointA = parseVector(arrow.pointAString, inputValues);
            arrow.pointB = parseVector(arrow.pointBString, inputValues);
        }

        foreach (DrillHole drillHole in drillHoles)
        {
            drillHole.position = parseVector(drillHole.positionString, inputValues);
        }
        
        foreach (DimensionText txt in text)
        {
            // Only labels loaded with a "values" array have a format string; the others keep their
            // text as loaded.
            if (txt.valueStrings.Count > 0)
            {
                object[] replacements = new object[txt.valueStrings.Count];
                for (int i = 0; i < replacements.Length; i++)
                {
                    // Each expression fills the placeholder with the same index, so
                    // valueStrings[0] feeds {0} in the format.
                    replacements[i] = equation.Evaluate(txt.valueStrings[i], inputValues);
                }

                Debug.Log("DimensionOverlayStep: attempting to format string with '" + txt.format + "' and " + replacements);
                txt.text = string.Format(AppCulture.Current, txt.format, replacements);
            }
            
            txt.position = parseVector(txt.positionString, inputValues);
        }

        korpusFront = parseVector(korpusFrontString, inputValues);
        korpusTop = parseVector(korpusTopString, inputValues);
        korpusTopThickness = equation.Evaluate(korpusTopThicknessString, inputValues);
    }

    /// <summary>
    /// Evaluates each of the first three comma parts as an expression; for example "w/2,0,d" takes
    /// x from w/2. Parts beyond three are ignored, fewer than three throw, and no part can itself
    /// contain a comma.
    /// </summary>
    private Vector3 parseVector(string vectorString, Dictionary<string, string> inputValues)
    {
        Vector3 vec = new Vector3();
        string[] parts = vectorString.Split(',');
        vec.x = (float)equation.Evaluate(parts[0], inputValues);
        vec.y = (float)equation.Evaluate(parts[1], inputValues);
        vec.z = (float)equation.Evaluate(parts[2], inputValues);
        return vec;
    }

    /// <summary>
    /// Uses the same layout as parseVector, but each part must be a number literal, parsed with the
    /// invariant culture.
    /// </summary>
    private Vector3 parseVector_Simple(string vectorString)
    {
        Vector3 vec = new Vector3();
        var vecParts = vectorString.Split(',');

        vec.x = float.Parse(vecParts[0], CultureInfo.InvariantCulture);
        vec.y = float.Parse(vecParts[1], CultureInfo.InvariantCulture);
        vec.z = float.Parse(vecParts[2], CultureInfo.InvariantCulture);
        return vec;
    }
}
