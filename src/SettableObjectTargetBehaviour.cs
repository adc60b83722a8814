/*
 * Lets code assign the trackable and its name to this ObjectTargetBehaviour at runtime.
 */
using UnityEngine;
using Vuforia;

public class SettableObjectTargetBehaviour : ObjectTargetBehaviour {
	public void SetTrackable(Trackable trackable) {
		mTrackable = trackable;
		mTrackableName = trackable.Name;
	}
}
