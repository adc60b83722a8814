/*
 * Builds and places 3D overlay geometry under a target transform: a transparent hinge model,
 * dimension arrows with dashed extension lines, drill holes, text labels, the Korpus object and an
 * animated screwdriver. Step positions are shifted by a left or right correction vector, mirrored
 * as objectWidth - x when the hinge is on the right, and converted to scene units through the
 * target's local scale. SetHingeSideLeft reads the angle stored by SetHingeAngle, so the angle
 * must be set first to take effect, and the side it stores drives every later placement. Objects
 * made by CreateOverlay go into overlayObjects for ClearOverlay to destroy, while the hinge and
 * screwdriver are kept and only deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlayBuilderScript : MonoBehaviour {

	/// <summary>
	/// Every arrow, dashed line, drill hole and text instance from CreateOverlay; ClearOverlay
	/// destroys them and empties the list.
	/// </summary>
	private List<GameObject> overlayObjects = new List<GameObject> ();
	public GameObject ArrowPrefab;
	public GameObject TextPrefab;
	public GameObject TransparentModelHost;

	private GameObject transparentHinge;
	/// <summary>
	/// Name of the prefab behind transparentHinge, or null when none is loaded; DrawHinge compares
	/// it to decide between reusing and replacing.
	/// </summary>
	private string hingePrefabName;
	/// <summary>
	/// The prefab's own local position, scale and rotation, captured at instantiation and reapplied
	/// on reparenting and on reuse.
	/// </summary>
	private Vector3 hingePosition;
	private Vector3 hingeScale;
	private Vector3 hingeRotation;

	public GameObject ScrewdriverPrefab;
	private GameObject screwdriver;
	/// <summary>
	/// Y rotation in degrees applied to TransparentModelHost by SetHingeSideLeft.
	/// </summary>
	private float hingeAngle;

	/// <summary>
	/// Chooses leftCorrection or rightCorrection and whether x coordinates are mirrored across
	/// objectWidth in every placement method.
	/// </summary>
	private bool isHingeOrientedLeft = true;
	public GameObject Korpus;
	public GameObject DrillHolePrefab;
	public GameObject DashedLinePrefab;
	private Animator screwdriverAnimator;
	private bool isRunningScrewdriverAnimation;

	public Animator ScalesAnimator;

	// Use this for initialization
	void Start () {
		// Long side over short side, so the ratio is at least 1 in either orientation.
		float screenRatio = Screen.width > Screen.height ? (float) Screen.width / (float)Screen.height : (float)Screen.height / (float)Screen.width;
		// Host depth falls linearly with the ratio: 16:9 (about 1.78) gives 840 - 521 ≈ 319, while
		// 4:3 (about 1.33) gives about 449.
		TransparentModelHost.transform.localPosition = new Vector3 (TransparentModelHost.transform.localPosition.x, TransparentModelHost.transform.localPosition.y, 840 - screenRatio * 293);
	}

	public void DrawHinge (string hingePrefabName) {
		// Same name reuses the existing instance and restores its saved transform; a different
		// name destroys it and falls through to load the new prefab.
		if (this.hingePrefabName != null) {
			if (hingePrefabName != this.hingePrefabName) {
				Destroy (transparentHinge); // Destroy the old hinge prefab - we want the new one
				this.hingePrefabName = null;
			} else {
				// Make existing transparentHinge visible
				transparentHinge.transform.localPosition = hingePosition;
				transparentHinge.transform.localScale = hingeScale;
				transparentHinge.transform.localEulerAngles = hingeRotation;

				transparentHinge.SetActive (true);
				return;
			}
		}
		// Loaded from the prefabs path under Resources; the next line logs whether it was found.
		GameObject hingePrefab = (GameObject)Resources.Load ("prefabs/" + hingePrefabName, typeof(GameObject));
		Debug.Log (hingePrefab == null ? "Couldn't find " + hingePrefabName + " prefab!" : "Found " + hingePrefabName + " prefab!");

		transparentHinge = Object.Instantiate (hingePrefab);
		this.hingePrefabName = hingePrefabName;
		// Take down the transform for later use
		hingePosition = transparentHinge.transform.localPosition;
		hingeScale = transparentHinge.transform.localScale;
		hingeRotation = transparentHinge.transform.localEulerAngles;

		// Assigning transform.parent keeps the world pose and rewrites local values, so the saved
		// prefab values are reapplied next, now relative to TransparentModelHost.
		transparentHinge.transform.parent = TransparentModelHost.transform;
		transparentHinge.transform.localPosition = hingePosition;
		transparentHinge.transform.localScale = hingeScale;
		transparentHinge.transform.localEulerAngles = hingeRotation;

		Debug.Log ("Created hinge from prefab!");
	}

	public void HideHinge () {
		if (null != transparentHinge) {
			transparentHinge.SetActive (false);
		}
	}

	public void SetHingeAngle(float angle) {
		hingeAngle = angle;
	}

	public void SetHingeSideLeft (bool isLeft) {
		isHingeOrientedLeft = isLeft;
		// Left uses the stored angle as is; right mirrors it as 180 - angle, so 30 becomes 150.
		if (isLeft) {
			TransparentModelHost.transform.localEulerAngles = new Vector3 (0, hingeAngle, 0);
		} else {
			TransparentModelHost.transform.localEulerAngles = new Vector3 (0, 180 - hingeAngle, 0);
		}
	}

	public void SetScale(float scale) {
		// Uniform scale on this builder's own transform, not on the target.
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public void ClearOverlay () {
		foreach (GameObject overlayObject in overlayObjects) {
			Destroy (overlayObject);
		}
		overlayObjects.Clear ();
		// Korpus is a scene object reused by PositionKorpus, so it is hidden rather than
		// destroyed; the hinge and screwdriver are left alone.
		Korpus.SetActive(false);
	}

	/// <summary>
	/// Appends to whatever overlayObjects already holds; nothing is cleared here.
	/// </summary>
	public void CreateOverlay(DimensionOverlayStep step, Transform targetTransform) {
		AddArrowsToTarget(step, targetTransform);
		AddDrillHolesToTarget(step, targetTransform);
		AddTextItemsToTarget(step, targetTransform);
		PositionKorpus (step, targetTransform);
	}

	private void AddArrowsToTarget(DimensionOverlayStep step, Transform targetTransform) {
		int arrowCount = step.arrows.Count;
		Debug.Log ("Found " + arrowCount + " arrows...");
		// Inverse of the target's x scale, applied to all three axes of arrows: a scale of 0.5
		// gives a factor of 2.
		float realUnitsToSceneUnits = 1f / targetTransform.localScale.x;
		for (int i = 0; i < arrowCount; i++) {
			DimensionArrow arrow = step.arrows [i];
			AddArrowToTarget (arrow, step, targetTransform, realUnitsToSceneUnits);
		}
	}

	private void AddArrowToTarget(DimensionArrow arrow, DimensionOverlayStep step, Transform parent, float realUnitsToSceneUnits) {
		GameObject arrowInstance = Object.Instantiate (ArrowPrefab);
		Transform arrowStart = arrowInstance.transform.Find ("arrow_start");
		Transform arrowEnd = arrowInstance.transform.Find ("arrow_end");
		Transform arrowMiddle = arrowInstance.transform.Find ("arrow_middle");

		// Find the distance between the two points
		float xDistance = (arrow.pointB.x - arrow.pointA.x) * realUnitsToSceneUnits;
		float yDistance = (arrow.pointB.y - arrow.pointA.y) * realUnitsToSceneUnits;
		float zDistance = (arrow.pointB.z - arrow.pointA.z) * realUnitsToSceneUnits;

		if (arrow.hasOffset) {
			AddDashedLinesToTarget (arrow, step, realUnitsToSceneUnits, parent);
		}

		float arrowLength = LengthOfVector (xDistance, yDistance, zDistance);
		arrowEnd.position = new Vector3 (arrowLength, 0, 0);
		// The middle shaft spans the length minus its start offset at both ends; e.g. length 10
		// with arrow_middle at x 0.5 gives an x scale of 9.
		arrowMiddle.localScale = new Vector3 (arrowLength - arrowMiddle.localPosition.x * 2, arrowMiddle.localScale.y, arrowMiddle.localScale.z);

		float angleBetweenSides = AngleBetweenVectors(xDistance, yDistance, zDistance, xDistance, 0, zDistance);
		float angleToTurn = AngleBetweenVectors (xDistance, 0, zDistance, 1, 0, 0);

		// Special case for a vertical line
		if (xDistance == 0 && zDistance == 0) {
			// The horizontal part is zero here, so the angle formula would divide 0 by 0; a
			// vertical arrow is instead tipped a fixed 90 degrees.
			angleBetweenSides = 90;
			angleToTurn = 90;
		} else {
			// angleBetweenSides is the elevation above the xz plane and angleToTurn the heading
			// from +x within it, both 0 to 180; direction (1, 1, 0) gives 45 and 0.
			angleBetweenSides = AngleBetweenVectors(xDistance, yDistance, zDistance, xDistance, 0, zDistance);
			angleToTurn = AngleBetweenVectors (xDistance, 0, zDistance, 1, 0, 0);
		}

		if (zDistance > 0) {
			// Acos loses the sign, so a positive z turns the other way: direction (0, 0, 1) gives
			// 90, then -90.
			angleToTurn = -angleToTurn;
		}

		// Flip for right side hinge
		if (!isHingeOrientedLeft) {
			// Mirrors the heading for a right hinge: 0 becomes 180, so an arrow along +x points
			// along -x.
			angleToTurn = 180 - angleToTurn;
		}

		Vector3 sideCorrection = isHingeOrientedLeft ? step.leftCorrection : step.rightCorrection;

		// Saved before parenting and restored after, because changing the parent rewrites
		// localScale to keep the world size.
		Vector3 scale = arrowInstance.transform.localScale;
		arrowInstance.transform.parent = parent;
		float xStartPos;
		if (isHingeOrientedLeft) {
			xStartPos = sideCorrection.x + arrow.pointA.x + arrow.offset.x;
		} else {
			// Right side mirrors x across the width and subtracts the offset; e.g. width 600,
			// pointA.x 50, offset.x 10 gives correction.x + 540.
			xStartPos = sideCorrection.x + ((float)step.objectWidth - arrow.pointA.x) - arrow.offset.x;
		}

		arrowInstance.transform.localScale = scale;
		// Heading is applied about y and elevation about z, matching how the arrow prefab lies
		// along its local x.
		arrowInstance.transform.localEulerAngles = new Vector3 (0, angleToTurn, angleBetweenSides);
		// The offset shifts the whole arrow away from the measured points; the dashed lines from
		// AddDashedLinesToTarget span that gap.
		arrowInstance.transform.localPosition = new Vector3 (realUnitsToSceneUnits * xStartPos, realUnitsToSceneUnits * (sideCorrection.y + arrow.offset.y + arrow.pointA.y), realUnitsToSceneUnits * (sideCorrection.z + arrow.offset.z + arrow.pointA.z));

		overlayObjects.Add (arrowInstance);
	}

	/// <summary>
	/// Places two dashed lines, at pointA and pointB, each as long as the offset and aimed along
	/// it, linking the measured points to the shifted arrow.
	/// </summary>
	private void AddDashedLinesToTarget (DimensionArrow arrow, DimensionOverlayStep step, float realUnitsToSceneUnits, Transform parent) {
		float angleBetweenSides;
		float angleToTurn;

		// Special case for a vertical line
		if (arrow.offset.x == 0 && arrow.offset.z == 0) {
			// Same zero-horizontal case as for arrows, judged on the offset direction instead of
			// the arrow direction.
			angleBetweenSides = 90;
			angleToTurn = 90;
		} else {
			angleBetweenSides = AngleBetweenVectors(arrow.offset.x, arrow.offset.y, arrow.offset.z, arrow.offset.x, 0, arrow.offset.z);
			angleToTurn = AngleBetweenVectors (arrow.offset.x, 0, arrow.offset.z, 1, 0, 0);
		}

		if (arrow.offset.z > 0) {
			angleToTurn = -angleToTurn;
		}

		// Flip for right side hinge
		if (!isHingeOrientedLeft) {
			angleToTurn = 180 - angleToTurn;
		}

		// Offset length in scene units, used as each line's x scale; e.g. offset (0, 20, 0) with
		// factor 2 gives 40.
		float dashLength = LengthOfVector (arrow.offset.x * realUnitsToSceneUnits, arrow.offset.y * realUnitsToSceneUnits, arrow.offset.z * realUnitsToSceneUnits);

		Vector3 sideCorrection = isHingeOrientedLeft ? step.leftCorrection : step.rightCorrection;
		GameObject dashedLine1 = Object.Instantiate (DashedLinePrefab);
		GameObject dashedLine2 = Object.Instantiate (DashedLinePrefab);
		dashedLine1.transform.parent = parent;
		dashedLine2.transform.parent = parent;
		dashedLine1.transform.localScale = new Vector3 (dashLength, 1, 1);
		dashedLine2.transform.localScale = dashedLine1.transform.localScale;
		dashedLine1.transform.localEulerAngles = new Vector3 (0, angleToTurn, angleBetweenSides);
		dashedLine2.transform.localEulerAngles = dashedLine1.transform.localEulerAngles;

		// Anchored at the unshifted pointA, mirrored across objectWidth for a right hinge; the
		// second line repeats this for pointB.
		dashedLine1.transform.localPosition = new Vector3 (realUnitsToSceneUnits * (sideCorrection.x + (isHingeOrientedLeft ? arrow.pointA.x : (float)step.objectWidth - arrow.pointA.x)), realUnitsToSceneUnits * (sideCorrection.y + arrow.pointA.y), realUnitsToSceneUnits * (sideCorrection.z + arrow.pointA.z));
		dashedLine2.transform.localPosition = new Vector3 (realUnitsToSceneUnits * (sideCorrection.x + (isHingeOrientedLeft ? arrow.pointB.x : (float)step.objectWidth - arrow.pointB.x)), realUnitsToSceneUnits * (sideCorrection.y + arrow.pointB.y), realUnitsToSceneUnits * (sideCorrection.z + arrow.pointB.z));

		overlayObjects.Add (dashedLine1);
		overlayObjects.Add (dashedLine2);
	}

	private void AddDrillHolesToTarget(DimensionOverlayStep step, Transform targetTransform) {
		int drillHoleCount = step.drillHoles.Count;
		Debug.Log ("Found " + drillHoleCount + " drill holes...");
		for (int i = 0; i < drillHoleCount; i++) {
			DrillHole drillHole = step.drillHoles [i];
			AddDrillHoleToTarget (drillHole, step, targetTransform);
		}
	}

	private void AddDrillHoleToTarget(DrillHole drillHole, DimensionOverlayStep step, Transform parent) {
		GameObject drillHoleInstance = Object.Instantiate (DrillHolePrefab);

		Vector3 sideCorrection = isHingeOrientedLeft ? step.leftCorrection : step.rightCorrection;
		Vector3 scale = drillHoleInstance.transform.localScale;
		drillHoleInstance.transform.parent = parent;
		drillHoleInstance.transform.localScale = scale;
		drillHoleInstance.transform.localEulerAngles = drillHole.rotation;
		// Divides each axis by that axis of the parent's scale; e.g. position x 100 under a scale
		// of 0.5 gives 200. The rotation above is taken from the data unmirrored.
		drillHoleInstance.transform.localPosition = new Vector3 ((sideCorrection.x + (isHingeOrientedLeft ? drillHole.position.x : (float)step.objectWidth - drillHole.position.x)) / parent.localScale.x, (sideCorrection.y + drillHole.position.y) / parent.localScale.y, (sideCorrection.z + drillHole.position.z) / parent.localScale.z);
		overlayObjects.Add (drillHoleInstance);
	}

	private void AddTextItemsToTarget(DimensionOverlayStep step, Transform targetTransform) {
		int textItemCount = step.text.Count;
		Debug.Log ("Found " + textItemCount + " text items...");
		for (int i = 0; i < textItemCount; i++) {
			DimensionText textItem = step.text [i];
			AddTextItemToTarget (textItem, step, targetTransform);
		}
	}

	private void AddTextItemToTarget(DimensionText textItem, DimensionOverlayStep step, Transform parent) {
		GameObject instance = Object.Instantiate (TextPrefab);
		TextMesh textMesh = instance.GetComponent<TextMesh> ();

		Vector3 sideCorrection = isHingeOrientedLeft ? step.leftCorrection : step.rightCorrection;

		textMesh.text = textItem.text;
		Vector3 scale = instance.transform.localScale;
		Vector3 rotation = instance.transform.localEulerAngles;
		instance.transform.parent = parent;
		instance.transform.localScale = scale;
		instance.transform.localEulerAngles = rotation;
		// Keeps the prefab's own scale and rotation through reparenting; only the text and
		// position come from the step.
		instance.transform.localPosition = new Vector3 ((sideCorrection.x + (isHingeOrientedLeft ? textItem.position.x : (float)step.objectWidth - textItem.position.x)) / parent.localScale.x, (sideCorrection.y + textItem.position.y) / parent.localScale.y, (sideCorrection.z + textItem.position.z) / parent.localScale.z);

		overlayObjects.Add (instance);
	}

	/// <summary>
	/// Shows Korpus, sizes its children to korpusDepth and korpusTopThickness, mirrors it on x for
	/// a right hinge and aims it along the direction from korpusTop to korpusFront.
	/// </summary>
	private void PositionKorpus(DimensionOverlayStep step, Transform targetTransform) {
		Korpus.SetActive (true);

		float realUnitsToSceneUnits = 1f / targetTransform.localScale.x;

		float korpusDepth = (float)step.korpusDepth * realUnitsToSceneUnits;

		Transform korpusBack = Korpus.transform.Find ("back");
		Transform korpusMiddle = Korpus.transform.Find("middle");
		Transform korpusTopThickness = Korpus.transform.Find("top_thickness");
		Transform korpusTopEdge = Korpus.transform.Find("top_edge");

		// back moves to -depth on x so the body reaches that far behind its origin.
		korpusBack.localPosition = new Vector3 (-korpusDepth, 0, 0);
		// middle fills the depth minus its inset at both ends; depth 20 with middle at x -1 gives
		// an x scale of 18.
		korpusMiddle.localScale = new Vector3 (korpusDepth - Mathf.Abs(korpusMiddle.localPosition.x) * 2, korpusMiddle.localScale.y, korpusMiddle.localScale.z);
		// z scale from thickness minus twice the inset: thickness 0.2 scene units with inset 0.02
		// gives (0.2 - 0.04) / 0.04 = 4.
		korpusTopThickness.localScale = new Vector3 (1f, 1f, ((float)step.korpusTopThickness * realUnitsToSceneUnits - korpusTopThickness.localPosition.z * 2) / 0.04f);
		korpusTopEdge.localPosition = new Vector3 (0, 0, (float)step.korpusTopThickness * realUnitsToSceneUnits);

		if (isHingeOrientedLeft) {
			Korpus.transform.localScale = new Vector3 (1f, 1f, 1f);
			Korpus.transform.localPosition = new Vector3 (realUnitsToSceneUnits * (step.leftCorrection.x + step.korpusTop.x), realUnitsToSceneUnits * (step.leftCorrection.y + step.korpusTop.y), realUnitsToSceneUnits * (step.leftCorrection.z + step.korpusTop.z));
		} else {
			// A -1 x scale mirrors the whole Korpus for the right side, and korpusTop.x is
			// mirrored across objectWidth.
			Korpus.transform.localScale = new Vector3 (-1f, 1f, 1f);
			Korpus.transform.localPosition = new Vector3 (realUnitsToSceneUnits * (step.rightCorrection.x + ((float)step.objectWidth - step.korpusTop.x)), realUnitsToSceneUnits * (step.rightCorrection.y + step.korpusTop.y), realUnitsToSceneUnits * (step.rightCorrection.z + step.korpusTop.z));
		}

		// On the right the x difference is taken the other way round, matching the -1 x scale set
		// above.
		float xDistance = isHingeOrientedLeft ? step.korpusFront.x - step.korpusTop.x : step.korpusTop.x - step.korpusFront.x;
		float yDistance = step.korpusFront.y - step.korpusTop.y;
		float zDistance = step.korpusFront.z - step.korpusTop.z;

		float angleBetweenSides;
		float angleToTurn;

		// Special case for a vertical line
		if (xDistance == 0 && zDistance == 0) {
			angleBetweenSides = 90;
			// A straight vertical direction gets a 90 degree tilt and no turn.
			angleToTurn = 0;
		} else {
			angleBetweenSides = AngleBetweenVectors(xDistance, yDistance, zDistance, xDistance, 0, zDistance);
			// Heading here is measured from -z rather than +x as for arrows: (0, 0, -1) gives 0,
			// (1, 0, 0) gives 90, negated just below to -90.
			angleToTurn = AngleBetweenVectors (xDistance, 0, zDistance, 0, 0, -1);
		}

		if (xDistance > 0) {
			angleToTurn = -angleToTurn;
		}

		// Tilt goes about x and heading about y; z stays 0.
		Korpus.transform.localEulerAngles = new Vector3 (angleBetweenSides, angleToTurn, 0);

		Debug.Log ("KORPUS: scale: (" + Korpus.transform.localScale.x + "," + Korpus.transform.localScale.y + "," + Korpus.transform.localScale.z + ") " +
			"position: (" + Korpus.transform.localPosition.x + "," + Korpus.transform.localPosition.y + "," + Korpus.transform.localPosition.z + ") " + 
			"rotation: (" + Korpus.transform.localEulerAngles.x + "," + Korpus.transform.localEulerAngles.y + "," + Korpus.transform.localEulerAngles.z + ")");
	}

	/// <summary>
	/// Returns degrees from 0 to 180 as acos of the normalised dot product; clamping stops rounding
	/// just past ±1 from giving NaN. A zero-length vector yields 0/0, hence the callers' special
	/// cases. (1, 1, 0) against (1, 0, 0) gives 45.
	/// </summary>
	private static float AngleBetweenVectors(float ax, float ay, float az, float bx, float by, float bz) {
		float lengthA = LengthOfVector (ax, ay, az);
		float lengthB = LengthOfVector (bx, by, bz);
		return Mathf.Acos (Mathf.Clamp (DotProduct (ax, ay, az, bx, by, bz) / (lengthA * lengthB), -1, 1)) * 180 / Mathf.PI;
	}

	private static float LengthOfVector(float x, float y, float z) {
		return Mathf.Sqrt (x * x + y * y + z * z);
	}

	private static float DotProduct(float ax, float ay, float az, float bx, float by, float bz) {
		return ax * bx + ay * by + az * bz;
	}

	/// <summary>
	/// The first call creates the screwdriver and parents it under targetTransform; later calls
	/// only reactivate it. Each call then places it at pointOfAdjustment, turns it by
	/// screwdriverOrientation and plays both animators.
	/// </summary>
	public void RunScrewdriverAnimation(MontiertStep step, Transform targetTransform) {
		if (null == screwdriver) {
			screwdriver = Object.Instantiate (ScrewdriverPrefab);
			screwdriverAnimator = screwdriver.transform.Find ("TransformWrapper/Screwdriver Animation").GetComponent<Animator> ();

			// We need to set these by hand because instantiate doesn't apply them
			Vector3 scale = screwdriver.transform.localScale;
			Vector3 position = screwdriver.transform.localPosition;
			Vector3 rotation = screwdriver.transform.localEulerAngles;
			screwdriver.transform.parent = targetTransform;
			screwdriver.transform.localScale = scale;
			screwdriver.transform.localPosition = position;
			screwdriver.transform.localEulerAngles = rotation;
		} else {
			screwdriver.SetActive (true);
		}

		Vector3 sideCorrection = isHingeOrientedLeft ? step.leftCorrection : step.rightCorrection;

		// Flip the adjustment based on the side, so they don't have to worry about it in GUI
		float xAdjustment;
		float yAdjustment;
		// Left uses the point as given. Right always mirrors x across objectWidth and mirrors y
		// across objectThickness only when flipY is set; z is never mirrored.
		if (isHingeOrientedLeft) {
			xAdjustment = step.pointOfAdjustment.x;
			yAdjustment = step.pointOfAdjustment.y;
		} else {
			xAdjustment = (float)step.objectWidth - step.pointOfAdjustment.x;
			yAdjustment = step.flipY ? (float)step.objectThickness - step.pointOfAdjustment.y : step.pointOfAdjustment.y;
		}

		isRunningScrewdriverAnimation = true;
		// Divided per axis by the target's scale, like drill holes and text.
		screwdriver.transform.localPosition = new Vector3 ((sideCorrection.x + xAdjustment) / targetTransform.localScale.x, (sideCorrection.y + yAdjustment) / targetTransform.localScale.y, (sideCorrection.z + step.pointOfAdjustment.z) / targetTransform.localScale.z);
		screwdriver.transform.localEulerAngles = GetRotationForOrientation (step.screwdriverOrientation);
		screwdriverAnimator.Play ("Playing");
		ScalesAnimator.Play ("Playing");

	}

	/// <summary>
	/// Speed 0 freezes both animators on their current frame until ResumeScrewdriverAnimation sets
	/// speed 1.
	/// </summary>
	public void PauseScrewdriverAnimation() {
		screwdriverAnimator.speed = 0;
		ScalesAnimator.speed = 0;
	}

	public void ResumeScrewdriverAnimation() {
		screwdriverAnimator.speed = 1;
		ScalesAnimator.speed = 1;
	}

	public void StopScrewdriverAnimation() {
		isRunningScrewdriverAnimation = false;
		if (null != screwdriver) {
			screwdriverAnimator.Play ("Stopped");
			screwdriver.SetActive (false);
		}
		// ScalesAnimator is stopped even when no screwdriver has been created yet.
		ScalesAnimator.Play ("Stopped");
	}

	/// <summary>
	/// Turns a direction vector into Euler angles: x is 180 when the direction points toward -x
	/// after side adjustment, y is the heading from +x (negated for positive z), z is the
	/// elevation. For a left hinge (-1, 0, 0) gives (180, 180, 0) and (0, 1, 0) gives (0, 0, 90).
	/// </summary>
	private Vector3 GetRotationForOrientation (Vector3 orientation) {
		float angleBetweensides;
		float angleToTurn;

		// For a right hinge the x component is negated before any angle is taken.
		float xDistance = isHingeOrientedLeft ? orientation.x : -orientation.x;
		float yDistance = orientation.y;
		float zDistance = orientation.z;

		// First check if we need to handle a special case where xDistance and zDistance are both 0
		if (xDistance == 0 && zDistance == 0) {
			angleBetweensides = 90;
			angleToTurn = 0;
		} else {
			angleBetweensides = AngleBetweenVectors(xDistance, yDistance, zDistance, xDistance, 0, zDistance);
			angleToTurn = AngleBetweenVectors (xDistance, 0, zDistance, 1, 0, 0);
		}

		if (zDistance > 0) {
			angleToTurn = -angleToTurn;
		}

		// Flip the whole thing for the opposite hinge
		return new Vector3 (xDistance < 0 ? 180 : 0, angleToTurn, angleBetweensides);
	}

}
