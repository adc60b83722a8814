/*
 * A Unity component that shows a two-column list step. It sets a prompt and column headers, builds
 * one clickable row per pair of values, sizes the scroll area to fit the rows, and reports the
 * clicked pair to a listener. Start caches the child UI elements by path, RunStep replaces any
 * earlier rows, and a row click records both values and completes the step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Utilities;

public class ListScript : MonoBehaviour
{
    public GameObject ListItemPrefab;

    private Text prompt;
    private Text columnHeaderA, columnHeaderB;
	private RectTransform scrollableAreaTransform;
	private float headerCellHeight;
	private RectTransform itemContainerTransform;

	private ListStep step;
    private StepListener listener;
    private List<GameObject> listItems;

    // Use this for initialization
    void Start()
    {
        // These child paths must match the prefab hierarchy; RunStep uses every reference cached
        // here.
        prompt = transform.Find("Prompt").GetComponent<Text>();
        scrollableAreaTransform = transform.Find("Border/ScrollView/ScrollableArea").GetComponent<RectTransform>();
        columnHeaderA = transform.Find("Border/ScrollView/ScrollableArea/HeaderCellA/ColumnHeaderA").GetComponent<Text>();
        columnHeaderB = transform.Find("Border/ScrollView/ScrollableArea/HeaderCellB/ColumnHeaderB").GetComponent<Text>();
		itemContainerTransform = transform.Find("Border/ScrollView/ScrollableArea/ItemContainer").GetComponent<RectTransform>();

		var headerCellTransform = transform.Find("Border/ScrollView/ScrollableArea/HeaderCellA").GetComponent<RectTransform>();
		headerCellHeight = headerCellTransform.sizeDelta.y;
	}

    public void RunStep(ListStep step, StepListener listener)
    {
        // A null argument leaves the previous step, listener and rows untouched.
        if(step == null || listener == null) { return; }

        this.step = step;
        this.listener = listener;

        prompt.text = step.prompt;
        columnHeaderA.text = step.columnA;
        columnHeaderB.text = step.columnB;

        ClearListItems();
        CreateListItems();
    }

    private void ClearListItems()
    {
        if(listItems != null)
        {
            foreach(var item in listItems)
            {
                GameObject.Destroy(item);
            }
            listItems.Clear();
        }
    }

    private void CreateListItems()
    {
		var rectTransform = ListItemPrefab.GetComponent<RectTransform>();
		var cellHeight = rectTransform.sizeDelta.y;
		// step.values is read as consecutive A/B pairs, so each row holds two values. Example: six
		// values with a 30-unit cell height give 3 rows and a 90-unit container.
		var containerHeight = cellHeight * (step.values.Count / 2);

		var scrollableAreaSize = scrollableAreaTransform.sizeDelta;
		// The scrollable area is the header height plus all rows, so the scroll view can reach the
		// last row.
		scrollableAreaTransform.sizeDelta = new Vector2(scrollableAreaSize.x, headerCellHeight + containerHeight);

		var containerSize = itemContainerTransform.sizeDelta;
		itemContainerTransform.sizeDelta = new Vector2(containerSize.x, containerHeight);

		listItems = new List<GameObject>();

		for (int i = 0, j = 0; i < step.values.Count; i += 2, j++)
		{
			var item = GameObject.Instantiate(ListItemPrefab);
			var t = item.GetComponent<RectTransform>();
			// Passing false keeps the prefab's local layout, so only the vertical offset set next
			// decides the row's place.
			t.SetParent(itemContainerTransform, false);
			// Rows stack downward from the container top: row 2 with height 30 sits at -60.
			t.localPosition = new Vector3(t.localPosition.x, -(cellHeight * j), t.localPosition.z);
			listItems.Add(item);

			var cellAText = t.Find("CellA/Text").GetComponent<Text>();
			var cellBText = t.Find("CellB/Text").GetComponent<Text>();

            cellAText.text = step.values[i].ToString() + step.unitsA;
			cellBText.text = step.values[i + 1].ToString() + step.unitsB;

            var button = item.GetComponent<Button>();

            // We need to copy this into the closure or it will change and we
            // will need to look up the right value at the index
            double valueA = step.values[i];
            double valueB = step.values[i + 1];
            button.onClick.AddListener(() => OnItemClick(valueA, valueB));
        }
    }

	private void OnItemClick(double valueA, double valueB)
	{
		// This ignores clicks if no step has been run.
		if(step == null || listener == null) { return; }

        listener.RecordValue(step.valueIdA, valueA.ToString(CultureInfo.InvariantCulture));
        listener.RecordValue(step.valueIdB, valueB.ToString(CultureInfo.InvariantCulture));
        // Both values are recorded before the step is reported complete.
        listener.OnStepComplete();
    }
}
