/*
 * Drives a floating single-choice list. ShowContent stores the callbacks and items, flags the item
 * whose Id matches the selection, and raises OnShowContent with the area to occupy. OnSelected
 * moves the Selected flag to the tapped item and calls the selection callback only when the Id
 * changed, unless NotifyAlways is set, and then hides the list. Hiding clears ItemList and raises
 * OnHideContent, and OnCancelClicked also runs the cancel callback after hiding.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LTest
{
	public class SelectorFloatingViewModel : BaseViewModel
	{

		#region Local Variables


		ICollection<SelectorItem> _items;
		double _rowHeight;
		string _title;
		Color _outBackCol;
		Color _floatingBackCol;
		DataTemplate _viewCellTemplate;
		Action<SelectorItem> OnSelected_Action;
		System.Action OnSelectionCancelled_Action;
		#endregion

		#region Local Properties

		public Command TapCommand;

		public event EventHandler<Rectangle> OnShowContent;
		public event EventHandler OnHideContent;

		public ICollection<SelectorItem> ItemList
		{
			get { return _items; }
			set { SetValue(ref _items, value, "ItemList"); }
		}

		public DataTemplate ItemTemplate
		{
			get { return _viewCellTemplate; }
			set { SetValue(ref _viewCellTemplate, value, "ItemTemplate"); }
		}

		public double RowHeight
		{
			get { return _rowHeight; }
			set { SetValue(ref _rowHeight, value, "RowHeight"); }
		}

		public Color OutBackgroundColor
		{
			get { return _outBackCol; }
			set { SetValue(ref _outBackCol, value, "OutBackgroundColor"); }
		}

		public Color FloatingBackgroundColor
		{
			get { return _floatingBackCol; }
			set { SetValue(ref _floatingBackCol, value, "FloatingBackgroundColor"); }
		}

		public string Title
		{
			get { return _title; }
			set
			{
				SetValue(ref _title, value, "Title");
				// IsTitleVisible and LBL_title_height derive from Title, so their change notices
				// are raised here.
				OnPropertyChanged("IsTitleVisible");
				OnPropertyChanged("LBL_title_height");
			}
		}




		public bool IsTitleVisible
		{
			get { return Title != null; }
		}

		public float LBL_title_height
		{
			// The title row is 30 high when a title exists and 0 otherwise.
			get { return (Title == null ? 0 : 30); }
		}


		public bool NotifyAlways { get; set; }



		#endregion

		#region Constructor

		public SelectorFloatingViewModel()
		{
			ItemList = null;
			RowHeight = 30;
			ItemTemplate = null;
			OnSelected_Action = null;
			NotifyAlways = false;

			// Hides the list without running the cancel callback.
			TapCommand = new Command(() => HideContent());
		}

		#endregion


		#region Public Methods

		public void ShowContent(string title, ICollection<SelectorItem> to_show, SelectorItem selected, Action<SelectorItem> onSelected_Action, Action onSelectionCancelled_Action, double x, double y, double w, double h)
		{
			// A null list does nothing, so no callbacks are stored and no event is raised.
			if (to_show == null)
				return;

			// The height covers every row. For example, a row height of 30 with 5 items gives 150.
			Rectangle r = new Rectangle(x, y, w, h * to_show.Count);

			OnSelected_Action = onSelected_Action;
			OnSelectionCancelled_Action = onSelectionCancelled_Action;
			Title = title;
			RowHeight = h;
			ItemList = to_show;

			foreach (SelectorItem item in ItemList)
			{
				if (selected != null && item.Id == selected.Id)
				{
					item.Selected = true;
				}
                else
                {
					item.Selected = false;
				}
			}

            OnShowContent?.Invoke(this, r);
		}

		public void OnSelected(ItemTappedEventArgs e)
		{
			// Holds an item Id rather than an index, and -1 means no item was selected before.
			int oldindex = -1;

			var sel_item = e.Item as SelectorItem;

			if (sel_item == null)
				return;

            // Taps on disabled items are ignored, and the list stays open.
            if (!sel_item.Enabled)
                return;

			// Clears every selected flag. If several were set, oldindex keeps the Id of the last
			// one.
			foreach (SelectorItem item in ItemList)
			{
				if (item.Selected )
				{
					oldindex = item.Id;
					item.Selected = false;
				}
			}

			sel_item.Selected = true;

			if (NotifyAlways)
			{
				OnSelected_Action?.Invoke(sel_item);
			}
			else
			{
				if (sel_item.Id != oldindex)
				{
					OnSelected_Action?.Invoke(sel_item);
				}
			}

			HideContent();
		}

		public void OnCancelClicked()
		{
			HideContent();

			OnSelectionCancelled_Action?.Invoke();
		}

		public void HideContent()
		{
			// Dropping the list means the next ShowContent starts from a fresh collection.
			ItemList = null;
			OnHideContent?.Invoke(this, EventArgs.Empty);
		}

		#endregion


	}
}
