using System;
using System.Linq;
using LTest;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    /// <summary>What a person does on the screen, handed to the views as their renderers would.</summary>
    static class Views
    {
        /// <summary>The first element below root (itself included) of type T that fits.</summary>
        public static T Find<T>(Element root, Func<T, bool> fits = null) where T : Element
        {
            if (root is T t && (fits == null || fits(t)))
                return t;
            foreach (var child in root.LogicalChildren)
            {
                var found = Find(child, fits);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Whether the element and all its parents are visible.</summary>
        public static bool Shown(VisualElement view)
        {
            for (Element e = view; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        /// <summary>A tap on a shown, drawn control: touch down, then release inside.</summary>
        public static void Tap(GestureView view)
        {
            Assert.True(Shown(view), "the control is not shown");
            var middle = new Point(view.Width / 2, view.Height / 2);
            view.OnGesture(GestureEvent.Down, middle);
            view.OnGesture(GestureEvent.UpInside, middle);
        }

        /// <summary>A press of the shown button with that text.</summary>
        public static void Press(Element root, string text)
        {
            var button = Find<Button>(root, b => b.Text == text && Shown(b));
            Assert.NotNull(button);
            button.SendClicked();
        }

        /// <summary>
        /// A tap on the shown, enabled view whose tap recognizer has that command parameter.
        /// </summary>
        public static void TapItem(Element root, string parameter)
        {
            var view = Find<View>(root, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => (t.CommandParameter as string) == parameter));
            Assert.True(view != null && Shown(view) && view.IsEnabled, "the item cannot be tapped");
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>Opens the menu from the top bar and taps its item (0 devices .. 4 about).</summary>
        public static void Menu(AppState state, int item)
        {
            Tap(MultiState(state.mainPage, "menu_open.png"));
            TapItem(Find<MenuView>(state.mainPage), item.ToString());
        }

        /// <summary>The cell that a list's renderer makes for an item (its group's, when grouped).</summary>
        public static Cell CellOf(ListView list, object item)
        {
            if (!list.IsGroupingEnabled)
                return Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]).First(c => c.BindingContext == item);
            for (int g = 0; g < list.TemplatedItems.Count; g++)
            {
                var group = ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(g);
                for (int i = 0; i < group.Count; i++)
                    if (group[i].BindingContext == item)
                        return group[i];
            }
            return null;
        }

        /// <summary>A tap on a cell's view, which its tap recognizer hands on.</summary>
        public static void TapCell(Cell cell)
        {
            var view = ((ViewCell)cell).View;
            var tap = Find<View>(view, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            tap.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tap);
        }

        /// <summary>Picks an item of the floating selector once it shows.</summary>
        public static void Choose(AppHost app, int index)
        {
            app.RunUntil(() => Find<ListView>(app.State.selectorView) != null && Shown(app.State.selectorView));
            var list = Find<ListView>(app.State.selectorView);
            list.NotifyRowTapped(index, list.TemplatedItems[index]);
        }

        public static MultiState MultiState(Element root, string imageKey) => Find<MultiState>(root, m => m.ImageKey == imageKey);
    }
}
