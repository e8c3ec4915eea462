/*
 * Shows a floating list as an overlay whose position and size come from its view model. The view
 * model raises OnShowContent with a target rectangle and OnHideContent to dismiss it; showing
 * grows the rectangle to fit the title, clamps it inside this layout, animates FloatingView into
 * place and, once the animation finishes, scrolls the list to the selected item on the main
 * thread. Hiding parks FloatingView in a 1 by 1 box off the top-left corner. Taps outside and item
 * taps are passed straight to the view model.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace LTest
{
    public partial class SelectorFloatingView : RelativeLayout
    {
        const string TAG = "FloatingListView";

        public SelectorFloatingView()
        {
            InitializeComponent();
            // The overlay starts hidden and parked until the view model asks for it.
            IsVisible = false;
            HideContent();
        }

        public SelectorFloatingViewModel ViewModel
        {
            get
            {
                return BindingContext as SelectorFloatingViewModel;
            }
            set
            {
                BindingContext = value;
                // Handlers are attached on each assignment of a view model.
                value.OnShowContent += OnShowContent;
                value.OnHideContent += OnHideContent;
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdateChildrenLayout();
            InvalidateLayout();
        }
        
        void OnShowContent(object sender, Rectangle e)
        {
            ShowContent(e);
        }

        void ShowContent(Rectangle e)
        {
            System.Diagnostics.Debug.WriteLine("FloatingListView ShowContent");

            // Adds room for the title label and the spacing under it, so the requested rectangle
            // covers only the list.
            e.Height += ViewModel.LBL_title_height + FloatingView.Spacing;

            Rectangle rect = LimitRectangleIfNeeded(e);
            IsVisible = true;
            Children.Add(FloatingView, (() => rect));
            // Animates to the clamped rectangle over 100 ms; the task's result is true when the
            // animation was cancelled.
            var layout_task = FloatingView.LayoutTo(rect, 100);
            InvalidateLayout();
            Task.Run(async () => 
            {
                var res = await layout_task;
                SelectorItem scroll_item = null;
                // If more than one item is Selected, the last one in the list wins.
                foreach (SelectorItem item in ViewModel.ItemList)
                {
                    if(item.Selected)
                    {
                        scroll_item = item;
                    }
                }
                ScrollToPosition scrollPos = ScrollToPosition.MakeVisible;
                if(scroll_item !=null)
                {
                    // The first item scrolls to the start and the last to the end; any other, or
                    // none, is only made visible.
                    if (scroll_item.Id == 0)
                    {
                        scrollPos = ScrollToPosition.Start;
                    }
                    else if (scroll_item.Id == ViewModel.ItemList.Count - 1)
                    {
                        scrollPos = ScrollToPosition.End;
                    }
                    
                }
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    
                    // The scroll runs only if the animation completed; a cancelled animation hides
                    // the overlay instead. BeginInvokeOnMainThread is needed because this code
                    // runs on a worker task.
                    if (!res)
                        List.ScrollTo(scroll_item, scrollPos, true);
                    else
                        HideContent();

                    
                });
                
            });
        }
        
        void OnHideContent(object sender, EventArgs args)
        {
            HideContent(); 
        }
        
        void HideContent()
        {
            System.Diagnostics.Debug.WriteLine("FloatingListView HideContent");
            // A 1 by 1 box at (-1, -1) keeps FloatingView laid out but out of view.
            Rectangle rect = new Rectangle(-1.0, -1.0, 1.0, 1.0);
            IsVisible = false;
            FloatingView.Layout(rect);
            InvalidateLayout();
        }

        /// <summary>
        /// Keeps a 10 unit margin: a rectangle taller or wider than the layout minus 20 is shrunk
        /// to fit and moved to 10, and one that overflows the right or bottom edge is shifted back.
        /// With layout height 500, Y 300 and height 400, the bottom 700 exceeds 500 so Y becomes
        /// 90.
        /// </summary>
        Rectangle LimitRectangleIfNeeded(Rectangle rect)
        {
            Rectangle rect_ = rect;

            System.Diagnostics.Debug.WriteLine("FloatingListView LimitRectangleIfNeeded rect X " + rect.X.ToString() + " Top " + rect.Top.ToString());

            if (rect_.Height > this.Height - 20)
            {
                rect_.Height = this.Height - 20;
                rect_.Y = 10;
            }

            if (rect_.Width > this.Width - 20)
            {
                rect_.Width = this.Width - 20;
                rect_.X = 10;
            }

            if (rect_.X + rect_.Width > this.Width)
            {
                rect_.X = this.Width - rect_.Width - 10;
            }

            if (rect_.Y + rect_.Height > this.Height)
            {
                rect_.Y = this.Height - rect_.Height - 10;
            }

            System.Diagnostics.Debug.WriteLine("FloatingListView LimitRectangleIfNeeded rect X " + rect_.X.ToString() + " Top " + rect_.Top.ToString());

            return rect_;
        }

        void Handle_TapOutside(object sender, System.EventArgs e)
        {
            ViewModel.OnCancelClicked();
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.OnSelected(e);
        }
    }
}
