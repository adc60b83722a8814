/*
 * Holds one drill hole. Its rotation is a numeric triple parsed at load, while its position stays
 * an expression string until DimensionOverlayStep.resolveInputValues evaluates it.
 */
using System.Globalization;
using SimpleJSON;
using UnityEngine;

public class DrillHole
{
    public string positionString;

    public Vector3 position;
    public Vector3 rotation;

    public DrillHole(JSONNode jsonObject)
    {
        positionString = jsonObject["position"].Value;
        position = new Vector3();

        // A rotation without three numeric comma parts throws here.
        string rot = jsonObject["rotation"].Value;
        string[] rotParts = rot.Split(',');
        rotation = new Vector3(float.Parse(rotParts[0], CultureInfo.InvariantCulture), float.Parse(rotParts[1], CultureInfo.InvariantCulture), float.Parse(rotParts[2], CultureInfo.InvariantCulture));
    }
}
