/*
 * Builds a named experience from JSON by reading the data set name and turning each entry of
 * "steps" into the matching Step subclass, in JSON order. The same string provider is passed to
 * every step, so each can localize its own text.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Experience {

    public string name;
    public string vuforiaDataSetName;
    public List<Step> steps;

    public Experience(JSONNode jsonObject, Assets.Scripts.Utilities.IStringProvider stringProvider) {
        steps = new List<Step>();

        name = jsonObject["name"].Value;
        vuforiaDataSetName = jsonObject["data_set"].Value;
        JSONArray stepsArray = jsonObject["steps"].AsArray;
        for (int i = 0; i < stepsArray.Count; i++) {
            JSONNode node = stepsArray[i];
            // Each entry's "type" is compared with the TYPE constants; an entry that matches none
            // is skipped without error.
            string type = node["type"].Value;
            if (InputValueStep.TYPE == type) {
                steps.Add(new InputValueStep(node, stringProvider));
            } else if (ListStep.TYPE == type) {
                steps.Add(new ListStep(node, stringProvider));
            } else if (GridStep.TYPE == type) {
                steps.Add(new GridStep(node, stringProvider));
            } else if (RecognizeStep.TYPE == type) {
                steps.Add(new RecognizeStep(node, stringProvider));
            } else if (DimensionOverlayStep.TYPE == type) {
                steps.Add(new DimensionOverlayStep(node, stringProvider));
            } else if (MontiertStep.TYPE == type) {
                steps.Add(new MontiertStep(node, stringProvider));
            }
        }
    }

}
