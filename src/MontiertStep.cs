/*
 * Loads a step with a localized description, object width and thickness, a flip flag and four
 * vectors. All four vectors are numeric triples parsed at load, so unlike the dimension overlay
 * step nothing here depends on input values.
 */
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using Assets.Scripts.Utilities;

public class MontiertStep : Step
{
    public static readonly string TYPE = "montiert";

    public string description;
    public double objectWidth;
    public double objectThickness;
    public Vector3 pointOfAdjustment;
    public Vector3 screwdriverOrientation;
    public Vector3 leftCorrection;
    public Vector3 rightCorrection;

    public bool flipY;

    public MontiertStep(JSONNode jsonObject, IStringProvider stringProvider)
    {
        description = jsonObject["description"].Value;
        objectWidth = jsonObject["width"].AsDouble;
        objectThickness = jsonObject["thickness"].AsDouble;
        flipY = jsonObject["flip_y"].AsBool;

        stringProvider.LocalizeString(ref description);
        
        string poaString = jsonObject["point_of_adjustment"].Value;
        string screwdriverOrientationString = jsonObject["screwdriver_orientation"].Value;
        string leftCorr = jsonObject["left_corrections"].Value;
        string rightCorr = jsonObject["right_corrections"].Value;

        // Any malformed vector string throws out of the constructor, so one bad field stops the
        // whole step from loading.
        pointOfAdjustment = parseVector(poaString);
        screwdriverOrientation = parseVector(screwdriverOrientationString);
        leftCorrection = parseVector(leftCorr);
        rightCorrection = parseVector(rightCorr);
    }

    /// <summary>
    /// Needs at least three comma-separated number literals, parsed with the invariant culture so
    /// "1.5" means the same on any locale. Extra parts are ignored and fewer than three throw.
    /// </summary>
    private Vector3 parseVector(string vectorString)
    {
        string[] parts = vectorString.Split(',');
        return new Vector3()
        {
            x = float.Parse(parts[0], CultureInfo.InvariantCulture),
            y = float.Parse(parts[1], CultureInfo.InvariantCulture),
            z = float.Parse(parts[2], CultureInfo.InvariantCulture)
        };
    }

    public string GetType()
    {
        return TYPE;
    }
}
