/*
 * Loads a recognition step: a localized description, left and right trackable names, an angle and
 * a model name.
 */
using SimpleJSON;

public class RecognizeStep : Step {

    public static readonly string TYPE = "recognition";

    public string description;
    public string trackableNameLeft;
    public string trackableNameRight;
    public float angle;
    public string model;

    public RecognizeStep(JSONNode jsonObject, Assets.Scripts.Utilities.IStringProvider stringProvider) {
        description = jsonObject["description"].Value;
        trackableNameLeft = jsonObject["trackable_name_left"].Value;
        trackableNameRight = jsonObject["trackable_name_right"].Value;
        angle = jsonObject["angle"].AsFloat;
        model = jsonObject["model"].Value;

        // Only the description is localized; the trackable and model names are kept as written.
        stringProvider.LocalizeString(ref description);
    }

    public string GetType() {
        return TYPE;
    }

}
