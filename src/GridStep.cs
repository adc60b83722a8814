/*
 * Loads a grid step: a localized prompt, a value id, and a list of items, in JSON order. Each item
 * pairs an image source with a numeric value.
 */
using System.Collections.Generic;
using SimpleJSON;
using Assets.Scripts.Utilities;

public class GridStep : Step {

    public static readonly string TYPE = "grid";

    public string valueId;
    public string prompt;
    public List<GridItem> values;

    public GridStep(JSONNode jsonObject, Assets.Scripts.Utilities.IStringProvider stringProvider)
    {
        values = new List<GridItem>();

        valueId = jsonObject["value_id"].Value;
        prompt = jsonObject["prompt"].Value;
        // The prompt is passed by ref so the provider can replace it in place; image sources are
        // not localized.
        stringProvider.LocalizeString(ref prompt);
        JSONArray valuesArray = jsonObject["values"].AsArray;
        for (int i = 0; i < valuesArray.Count; i++)
        {
            JSONNode node = valuesArray[i];
            values.Add(new GridItem(node));
        }
    }

    public string GetType()
    {
        return TYPE;
    }
    
    public class GridItem
    {
        public string imageSource;
        public double value;
        /// <summary>
        /// Each item reads "image_source" and "value" from its own JSON object; the value uses
        /// SimpleJSON's AsDouble rather than double.Parse.
        /// </summary>
        public GridItem(JSONNode jsonObject)
        {
            imageSource = jsonObject["image_source"].Value;
            value = jsonObject["value"].AsDouble;
        }
    }
    
}
