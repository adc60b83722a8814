/*
 * Loads a numeric input step: prompt, image, unit label, minimum and maximum bounds, and a
 * continue label. Only the prompt and the continue label are localized.
 */
using SimpleJSON;

public class InputValueStep : Step {

    public static readonly string TYPE = "input_value";

    public string valueId;
    public string prompt;
    public string imageSource;
    public string unitString;
    public double minValue;
    public double maxValue;
    /// <summary>
    /// Starts as a lookup key, which the provider can overwrite with localized text during
    /// construction.
    /// </summary>
    public string continueString = "@ar_continue";

    public InputValueStep(JSONNode jsonObject, Assets.Scripts.Utilities.IStringProvider stringProvider) {
        valueId = jsonObject["value_id"].Value;
        prompt = jsonObject["prompt"].Value;
        imageSource = jsonObject["image_source"].Value;
        unitString = jsonObject["unit_string"].Value;
        // double.Parse with the invariant culture expects "." as the decimal mark. A missing or
        // non-numeric bound throws instead of defaulting.
        minValue = double.Parse(jsonObject["min_value"].Value, System.Globalization.CultureInfo.InvariantCulture);
        maxValue = double.Parse(jsonObject["max_value"].Value, System.Globalization.CultureInfo.InvariantCulture);

        stringProvider.LocalizeString(ref prompt);
        stringProvider.LocalizeString(ref continueString);
    }

    public string GetType() {
        return TYPE;
    }

}
