/*
 * Holds one dimension arrow between two points. The point coordinates stay as expression strings
 * until input values are known, and an optional fixed offset is parsed at load.
 */
using System.Globalization;
using UnityEngine;
using SimpleJSON;

public class DimensionArrow
{
    /// <summary>
    /// DimensionOverlayStep.resolveInputValues turns these into pointA and pointB; until then both
    /// vectors stay at zero.
    /// </summary>
    public string pointAString;
    public string pointBString;

    public Vector3 pointA;
    public Vector3 pointB;

    public bool hasOffset;
    public Vector3 offset;

    public DimensionArrow(JSONNode jsonObject)
    {
        pointAString = jsonObject["pointA"].Value;
        pointBString = jsonObject["pointB"].Value;
        pointA = new Vector3();
        pointB = new Vector3();

        // Any failure here is caught, leaving hasOffset false and offset zero. Failures include an
        // empty field, fewer than three comma parts, or a non-numeric part.
        try
        {
            string offsetStr = jsonObject["offset"].Value;
            string[] parts = offsetStr.Split(',');

            offset = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
            hasOffset = true;
            Debug.Log("Arrow has offset (" + offset.x + "," + offset.y + "," + offset.z + ")");
        }
        catch (System.Exception ex)
        {
            // there's no offset
            Debug.Log("Arrow has no offset or an error was thrown reading the offset");
            offset = new Vector3();
        }
    }
}
