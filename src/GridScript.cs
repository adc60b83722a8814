/*
 * Lays out one square, clickable tile per value of a GridStep inside a scroll view and reports the
 * chosen value to a StepListener. Start caches the scroll view width, the scrollable content area
 * and the prompt text. RunStep stores the step and listener, shows the prompt and builds the
 * tiles. A tile click destroys every tile, records the tile's value as an invariant-culture string
 * under the step's valueId and then signals completion.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GridScript : MonoBehaviour {
	public const float INNER_ITEM_SPACING = 15;
	public const int ITEMS_PER_ROW = 3;

	public GameObject GridItemPrefab;
	private float scrollViewWidth;
	private RectTransform scrollableAreaTransform;
	private Text prompt;

	private GridStep step;
	private StepListener listener;

	private List<GameObject> gridItems = new List<GameObject>();

	// Use this for initialization
	void Start () {
		RectTransform scrollViewTransform = transform.Find ("ScrollView").GetComponent<RectTransform> ();
		scrollViewWidth = scrollViewTransform.sizeDelta.x;
		scrollableAreaTransform = transform.Find ("ScrollView/ScrollableArea").GetComponent<RectTransform> ();
		prompt = transform.Find ("Prompt").GetComponent<Text> ();
	}

	public void RunStep(GridStep step, StepListener listener) {
		if (step == null || listener == null) {
			return;
		}
		this.step = step;
		this.listener = listener;

		prompt.text = step.prompt;

		CreateGridItems ();
	}

	private void ClearGridItems() {
		if (gridItems != null) {
			foreach (GameObject gridItem in gridItems) {
				Destroy (gridItem);
			}
			gridItems.Clear ();
		}
	}

	private void CreateGridItems() {
		RectTransform gridItemTransform = GridItemPrefab.GetComponent<RectTransform>();
		// Three columns share the width left after two gaps; e.g. a width of 345 gives (345 - 30)
		// / 3 = 105 per tile.
		float itemWidth = (scrollViewWidth - (ITEMS_PER_ROW - 1) * INNER_ITEM_SPACING) / ITEMS_PER_ROW;
		// Ceiling division by integer arithmetic: 7 values give 1 + 6 / 3 = 3 rows, 3 values give
		// 1 row.
		int numRows = 1 + (step.values.Count - 1) / ITEMS_PER_ROW;

		// Content height is the rows of tiles plus the gaps between them, so 3 rows of 105 give
		// 315 + 30 = 345; the width is kept.
		scrollableAreaTransform.sizeDelta = new Vector2 (scrollableAreaTransform.sizeDelta.x, numRows * itemWidth + (numRows - 1) * INNER_ITEM_SPACING);
		for (int i = 0; i < step.values.Count; i++) {
			int x = i % ITEMS_PER_ROW;
			int y = i / ITEMS_PER_ROW;

			GameObject gridItem = Object.Instantiate (GridItemPrefab);
			RectTransform gridItemRectTransform = gridItem.GetComponent<RectTransform> ();
			gridItemRectTransform.SetParent (scrollableAreaTransform, false);
			// Column x and row y step by tile size plus spacing; y is negated so rows run downward
			// from the content origin.
			gridItemRectTransform.localPosition = new Vector3 (x * itemWidth + x * INNER_ITEM_SPACING, -(y * itemWidth + y * INNER_ITEM_SPACING), gridItemRectTransform.localPosition.z); 
			gridItemRectTransform.sizeDelta = new Vector2 (itemWidth, itemWidth);

			gridItems.Add (gridItem);

			Image image = gridItem.transform.Find ("Image").GetComponent<Image> ();
			image.sprite = (Sprite)Resources.Load (step.values [i].imageSource, typeof(Sprite));

			Button button = gridItem.GetComponent<Button> ();
			// Declared inside the loop, so each click closure captures its own tile's value.
			double value = step.values [i].value;
			button.onClick.AddListener(() => {OnItemClick(value);});
		}
	}

	private void OnItemClick(double value) {
		if (step == null || listener == null) {
			return;
		}
		// Tiles are removed before the listener is told, so the grid is empty when the next step
		// starts.
		ClearGridItems ();

		listener.RecordValue (step.valueId, value.ToString (System.Globalization.CultureInfo.InvariantCulture));

		listener.OnStepComplete ();
	}
}
