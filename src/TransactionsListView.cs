/*
 * Shows a scrolling list of transactions in an Endgame ListView with a single TAPS column. AddData
 * turns each entry of a JSON txs array into a list item whose sub-items hold amount, username,
 * relative date and comments, in that order. Rows are built lazily: a prefab is instantiated when
 * an item becomes visible and destroyed when it leaves view. A column click either sorts by that
 * column, alternating direction, or cycles the column's width. Paging down in the list is
 * forwarded to whatever handler was assigned to PageDown.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Endgame;

public class TransactionsListView : MonoBehaviour {

	public delegate void OnPageDownEventHandler();
	
	
	static TransactionsListView transactionsListView;
	/// <summary>
	/// Caches the first TransactionsListView found in the scene. When none exists it logs an error
	/// and returns null, then searches again on the next call.
	/// </summary>
	public static TransactionsListView Instance() {
		if (!transactionsListView) {
			transactionsListView = FindObjectOfType(typeof (TransactionsListView)) as TransactionsListView;
			if (!transactionsListView) {
				Debug.LogError("There needs to be one active TransactionsListView script on a GameObject scene");
			}
		}
		
		return transactionsListView;
	}
	
	public Endgame.ListView     ListView;
	public GameObject           TwoTextsPrefab;
	public GameObject           ListItemPrefab;
	public OnPageDownEventHandler	PageDown;

	private const           int columnWidthCount = 3;
	private int[]           columnWidthStates;
	private bool            clickingAColumnSorts = true;
	private bool            columnSortAscending = true;
	private int[]           columnWidths = new int[columnWidthCount];

	private int columnCount {get {return ListView.Columns.Count; } }

	public void Start()
	{
		SetUpListView();
		ListView.ColumnClick += OnColumnClick;
		
		// Sized after SetUpListView so there is one width state for each column added there.
		columnWidthStates = new int[columnCount];
		for (int i = 0; i < columnCount; i++)
		{
			columnWidthStates[i] = 0;
		}
		
		// Set after the column exists, so it overrides the default width of the TAPS column.
		ListView.Columns [0].Width = 801;
		
		ListView.SubItemClicked += OnSubItemClicked;
		ListView.ItemChanged += OnItemChanged;
		ListView.PageDown = OnListViewPageDown;
	}
	
	public void OnListViewPageDown() {
		PageDown();
	}
	
	public void OnSubItemClicked(PointerEventData pointerEventData, ListViewItem.ListViewSubItem subItem)
	{
	}
	
	public void OnItemChanged(ListViewItem listViewItem)
	{
	}
	
	private ListViewItem CreateListViewItem(string timestamp, string username, string amount, string comments) {
		string[] itemStrings;
		// This order fixes the sub-item indices read elsewhere: 0 amount, 1 username, 2 timestamp,
		// 3 comments.
		itemStrings = new string[]{amount, username, timestamp, comments};

		return new ListViewItem(itemStrings)
		{
			UseItemStyleForSubItems = false
		};
	}
	
	private void AddListViewItem(string transDate, string transUsername, string transAmount, string transComments) {
		System.DateTime transDateTime;
		
		// Entries whose date does not parse are skipped without notice. The amount is divided by
		// 1000 and shown with three decimals, so "12345" becomes 12.345.
		if (System.DateTime.TryParse (transDate, out transDateTime)) {
			ListViewItem listViewItem = CreateListViewItem(GameData.RelativeDateTimeCount (transDateTime), transUsername, (float.Parse (transAmount) / 1000f).ToString ("F3"), transComments);
			ListView.Items.Add(listViewItem);
		}
	}
	
	private void SetUpListView()
	{
		if (ListView != null)
		{
			// Layout is suspended while the handlers and the column are added, then resumed once
			// at the end.
			ListView.SuspendLayout();
			
			ListView.ItemBecameVisible += OnItemBecameVisible;
			ListView.ItemBecameInvisible += OnItemBecameInvisible;
			
			ColumnHeader TAPSheader = new ColumnHeader();
			TAPSheader.Text = "TAPS";
			ListView.Columns.Add(TAPSheader);
			
			ListView.ResumeLayout();
		}
	}
	
	
	private void OnItemBecameVisible(ListViewItem item)
	{
		Text amountField;
		
		GameObject listItemObj = GameObject.Instantiate(ListItemPrefab);
		
		
		// ListItemPrefab must contain these child paths for the lookups to find their Text
		// components.
		amountField = listItemObj.transform.Find ("ColumnPanel1/Amount").GetComponent<Text>();
		
		// Sub-item 1 holds the entry's to field, so an entry sent to the signed-in user shows its
		// amount in green. Any other entry shows it in red with a leading minus, so 2.500 becomes
		// -2.500.
		if (item.SubItems [1].Text.Equals (VeldetoManager.username)) {
			amountField.color = new Color32(77, 140, 28, 255);
			amountField.text = item.SubItems[0].Text;
		} else {
			amountField.color = new Color32(179, 46, 39, 255);
			amountField.text = "-" + item.SubItems[0].Text;
		}

		listItemObj.transform.Find("ColumnPanel2/RowPanel1/Username").GetComponent<Text>().text = item.SubItems[1].Text;
		listItemObj.transform.Find("ColumnPanel2/RowPanel2/Date").GetComponent<Text>().text = item.SubItems[2].Text;

		listItemObj.transform.Find("ColumnPanel3/Comments").GetComponent<Text>().text = item.SubItems[3].Text;
		
		// OnItemBecameInvisible later finds and destroys the row through this sub-item, so each
		// visible item owns one instantiated row.
		item.SubItems[0].CustomControl = listItemObj.transform as RectTransform;


	}
	
	private void OnItemBecameInvisible(ListViewItem item)
	{
		ListViewItem.ListViewSubItem subItem = item.SubItems[0];
		if (subItem != null)
		{
			Destroy(subItem.CustomControl.gameObject);
		}
	}
	


	///////////buttons///////
		
	// This is just a test method to show how we could toggle the sort mode.
	// Typically, a user of a list-view would not have this option on a button.
	public void OnToggleColumnClickModeButtonClicked()
	{
		clickingAColumnSorts = !clickingAColumnSorts;
	}
	
	
	
	private void OnColumnClick(object sender, ListView.ColumnClickEventArgs e)
	{
		if (clickingAColumnSorts)
		{
			ListView listView = (ListView)sender;
			// The comparer takes the current direction before the flag flips, so clicks sort
			// ascending, then descending, then ascending again, with one flag shared by all
			// columns.
			listView.ListViewItemSorter = 
				new ListViewItemComparer(e.Column, columnSortAscending);
			
			columnSortAscending = !columnSortAscending;
		}
		else
		{
			IncrementColumnWidthState(e.Column);
		}
	}
	
	public void AddData(SimpleJSON.JSONNode jsResponse) {
		if (ListView != null)
		{

			ListView.SuspendLayout();

			// Each txs entry supplies date, to, amount and comments, and suspended layout lets the
			// whole batch be added with a single relayout.
			for (int i=0; i<jsResponse["txs"].Count; i++)
			{
				AddListViewItem (jsResponse["txs"][i]["date"],
				                 jsResponse["txs"][i]["to"],
				                 jsResponse ["txs"][i] ["amount"],
				                 jsResponse["txs"][i]["comments"]);
			
			}
			
			ListView.ResumeLayout();
		}
	}
	
	// This IComparer implementation is associated with the ListView.ColumnClick
	// event. When a user clicks on a column header, this comparer gets attached
	// to the ListView. As a result, ListView will use this class when sorting
	// the items in the list.
	private class ListViewItemComparer : System.Collections.IComparer
	{
		private int columnIndex;
		private bool sortAscending = true;
		
		public ListViewItemComparer(int columnIndex, bool sortAscending)
		{
			this.columnIndex = columnIndex;
			this.sortAscending = sortAscending;
		}
		
		public int Compare(object object1, object object2)
		{
			int compareResult = CompareAscending(object1, object2);
			// Descending order comes from negating the ascending result.
			return sortAscending ? compareResult : -compareResult;
		}
		
		private int CompareAscending(object object1, object object2)
		{
			ListViewItem listViewItem1 = object1 as ListViewItem;
			ListViewItem listViewItem2 = object2 as ListViewItem;
			
			ListViewItem.ListViewSubItem subItem1 = listViewItem1.SubItems[columnIndex];
			ListViewItem.ListViewSubItem subItem2 = listViewItem2.SubItems[columnIndex];
			
			// Every column falls to the default case and compares by text.
			switch(columnIndex)
			{
			default:
				return CompareSubItemsByText(subItem1, subItem2);
			}
		}
		
		private int CompareSubItemsByText(ListViewItem.ListViewSubItem subItem1, ListViewItem.ListViewSubItem subItem2)
		{
			// This is a text comparison, so amounts sort as strings and "10.000" comes before
			// "9.000".
			return string.Compare(subItem1.Text, subItem2.Text);
		}
	}
	
	private void IncrementColumnWidthState(int columnIndex)
	{
		// Cycles the state through 0, 1, 2 and back to 0, then applies the width stored at that
		// index of columnWidths.
		columnWidthStates[columnIndex]++;
		if (columnWidthStates[columnIndex] >= columnWidthCount)
		{
			columnWidthStates[columnIndex] = 0;
		}
		int newWidth = columnWidths[columnWidthStates[columnIndex]];
		ListView.Columns[columnIndex].Width = newWidth;
	}
}
