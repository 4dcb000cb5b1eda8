// Replacement for the rest of the Endgame list view (its CustomButton and CustomSelectable are in
// src/Endgame): the members the scripts call, written from their use. It compiles into the same
// assembly as src/Endgame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Endgame
{
	public class ColumnHeader
	{
		public string Text;
		public int Width;
	}

	public class ListViewItem
	{
		public class ListViewSubItem
		{
			public string Text;
			public RectTransform CustomControl;
		}

		public readonly List<ListViewSubItem> SubItems;
		public bool UseItemStyleForSubItems = true;

		public ListViewItem(string[] items)
		{
			SubItems = items.Select(text => new ListViewSubItem { Text = text }).ToList();
		}
	}

	public class ListView : MonoBehaviour
	{
		public class ColumnClickEventArgs
		{
			public int Column;
		}

		public class ColumnHeaderCollection : List<ColumnHeader>
		{
			internal ListView owner;

			public new void Add(ColumnHeader column)
			{
				base.Add(column);
				owner.AddHeaderButton(column, Count - 1);
			}
		}

		public class ListViewItemCollection : List<ListViewItem>
		{
			internal ListView owner;

			public new void Add(ListViewItem item)
			{
				base.Add(item);
				owner.Layout();
			}
		}

		public delegate void ItemEventHandler(ListViewItem item);
		public delegate void ColumnClickEventHandler(object sender, ColumnClickEventArgs e);
		public delegate void SubItemClickedEventHandler(PointerEventData pointerEventData, ListViewItem.ListViewSubItem subItem);
		public delegate void PageDownEventHandler();

		public event ItemEventHandler ItemBecameVisible;
		public event ItemEventHandler ItemBecameInvisible;
		public event ItemEventHandler ItemChanged;
		public event ColumnClickEventHandler ColumnClick;
		public event SubItemClickedEventHandler SubItemClicked;
		public PageDownEventHandler PageDown;

		/// <summary>How many rows fit in the view.</summary>
		public int VisibleRowCount = 10;
		public readonly ColumnHeaderCollection Columns;
		public readonly ListViewItemCollection Items;
		public bool Initialised { get; private set; }

		IComparer sorter;
		int layoutSuspended;
		int selectedIndex = -1;
		Transform rows;
		List<ListViewItem> visible = new List<ListViewItem>();

		public ListView()
		{
			Columns = new ColumnHeaderCollection { owner = this };
			Items = new ListViewItemCollection { owner = this };
		}

		void Awake()
		{
			gameObject.AddComponent<CustomSelectable>().Owner = this;
		}

		void Start()
		{
			Initialised = true;
		}

		/// <summary>Setting a sorter sorts the items with it.</summary>
		public IComparer ListViewItemSorter {
			get { return sorter; }
			set {
				sorter = value;
				Layout();
			}
		}

		public bool IsFirstItemSelected { get { return Items.Count > 0 && selectedIndex == 0; } }
		public bool IsLastItemSelected { get { return Items.Count > 0 && selectedIndex == Items.Count - 1; } }

		/// <summary>Gaining focus selects the first row when none is selected.</summary>
		public void OnSelect(bool selected)
		{
			if (selected && selectedIndex < 0 && Items.Count > 0) selectedIndex = 0;
		}

		public void SuspendLayout() { layoutSuspended++; }

		public void ResumeLayout()
		{
			layoutSuspended--;
			Layout();
		}

		void AddHeaderButton(ColumnHeader column, int index)
		{
			GameObject header = new GameObject(column.Text);
			header.transform.SetParent(transform);
			header.AddComponent<Text>().text = column.Text;
			header.AddComponent<CustomButton>().onClick.AddListener(() => {
				if (ColumnClick != null) ColumnClick(this, new ColumnClickEventArgs { Column = index });
			});
		}

		// Sorts the items, then shows the first VisibleRowCount of them: rows that leave the view
		// raise ItemBecameInvisible, rows that come into it ItemBecameVisible.
		void Layout()
		{
			if (layoutSuspended > 0) return;
			if (sorter != null) {
				ListViewItem[] sorted = Items.ToArray();
				System.Array.Sort(sorted, sorter);
				Items.Clear();
				Items.AddRange(sorted);
			}
			List<ListViewItem> shown = Items.Take(VisibleRowCount).ToList();
			foreach (ListViewItem item in visible.Except(shown)) if (ItemBecameInvisible != null) ItemBecameInvisible(item);
			foreach (ListViewItem item in shown.Except(visible)) if (ItemBecameVisible != null) ItemBecameVisible(item);
			visible = shown;
			if (rows == null) {
				rows = new GameObject("Rows").transform;
				rows.SetParent(transform);
			}
			foreach (ListViewItem item in shown)
				if (item.SubItems[0].CustomControl) item.SubItems[0].CustomControl.SetParent(rows);
		}
	}
}
