/*
 * Shows a floating selection panel at a rectangle supplied by a view model, and removes it again
 * when asked. Setting ViewModel binds it and subscribes to its show and hide events. ShowContent
 * enlarges the rectangle by the title and padding heights, waits until this layout has a size, and
 * keeps the rectangle inside the layout. It then adds the panel as a child and scrolls the list to
 * the selected item. Taps outside the panel and taps on rows are passed on to the view model.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ralrovio {
	public partial class SelectorFloatingView : RelativeLayout {

		private const string TAG = "SelectorFloatingView";

		public SelectorFloatingViewModel ViewModel {
			get { return BindingContext as SelectorFloatingViewModel; }

			set {
				BindingContext = value;
				value.OnShowContent += OnShowContent;
				value.OnHideContent += OnHideContent;
			}
		}

		public SelectorFloatingView() {
			InitializeComponent();

			// The overlay and panel start hidden until the view model requests a show.
			IsVisible = false;
			HideContent();
		}

		protected override void OnParentSet() {
			base.OnParentSet();
			UpdateChildrenLayout();
			InvalidateLayout();
		}

		private void OnShowContent(object sender, Rectangle e) {
			ShowContent(e);
		}

		private void ShowContent(Rectangle e) {
			Utils.LOGUtils.Log(TAG, "ShowContent", AppDef.VerbD, true);
			// The caller's rectangle covers only the list rows, so the title and both paddings are
			// added to fit the whole panel; a retry starts again from the caller's rectangle.
			Rectangle requested = e;
			e.Height += (ViewModel.LBL_title_height +
				FloatingView.Padding.VerticalThickness + FloatingView_StackLayout.Padding.VerticalThickness);

			IsVisible = true;
			// Until this layout has been measured its size is not positive, so the show is retried
			// on the main thread after a short pause instead of clamping against a zero size.
			if (Width <= 0 || Height <= 0) {
				Task.Run(async () => {
					Thread.Sleep(1);
					Device.BeginInvokeOnMainThread(() => {
						ShowContent(requested);
					});
				});
				return;
			}

			Rectangle rect = LimitRectangleIfNeeded(e);

			if (!Children.Contains(FloatingView)) {
				Utils.LOGUtils.Log(TAG, "Add floating view", AppDef.VerbD, true);
				// HideContent removes the panel, so each new show adds it again with the clamped
				// rectangle as its bounds.
				Children.Add(FloatingView, () => rect);
			}

			Utils.LOGUtils.Log(TAG, "ShowContent rect X: " + rect.X + " T: " + rect.Top + " W: " + rect.Width + " H: " + rect.Height, AppDef.VerbD, true);
			InvalidateLayout();

			Task.Run(async () => {
				SelectorItem scroll_item = null;
				// If several items are selected, the last one wins; if none is, scroll_item stays
				// null.
				foreach (SelectorItem item in ViewModel.ItemList) {
					if (item.Selected) {
						scroll_item = item;
					}
				}

				ScrollToPosition scrollPos = ScrollToPosition.Start;

				Device.BeginInvokeOnMainThread(() => {
					Utils.LOGUtils.Log(TAG, "List scroll to pos " + scrollPos.ToString(), AppDef.VerbW, true);
					List.ScrollTo(scroll_item, position: scrollPos, animated: true);
				});
			});
		}

		private void OnHideContent(object sender, EventArgs args) {
			HideContent();
		}

		private void HideContent() {
			Utils.LOGUtils.Log(TAG, "HideContent", AppDef.VerbD, true);
			IsVisible = false;
			if (Children.Contains(FloatingView)) {
				Utils.LOGUtils.Log(TAG, "Remove Floating View", AppDef.VerbD, true);
				Children.Remove(FloatingView);
			}
			InvalidateLayout();
		}

		/// <summary>
		/// Example: in a 300×400 layout, a rectangle at Y=250 with height 200 is not oversized but
		/// ends at 450, so Y becomes 400−200−10=190.
		/// </summary>
		private Rectangle LimitRectangleIfNeeded(Rectangle rect) {
			if (Height <= 0 || Width <= 0) {
				return Rectangle.Zero;
			}

			// An oversized rectangle is shrunk to leave a 10-unit margin on both sides.
			if (rect.Height > Height - 20) {
				rect.Height = Height - 20;
				rect.Y = 10;
			}

			if (rect.Width > Width - 20) {
				rect.Width = Width - 20;
				rect.X = 10;
			}

			if (rect.X + rect.Width > Width) {
				rect.X = Width - rect.Width - 10;
			}
			if (rect.Y + rect.Height > Height) {
				rect.Y = Height - rect.Height - 10;
			}
			return rect;
		}

		/// <summary>
		/// A tap on the area around the panel counts as cancelling the selection.
		/// </summary>
		private void Handle_TapOutside(object sender, EventArgs e) {
			ViewModel.OnCancelClicked();
		}

		#region FloatingView
		private void Handle_ItemTapped(object sender, ItemTappedEventArgs e) {
			ViewModel.OnSelected(e);
		}
		#endregion
	}
}
