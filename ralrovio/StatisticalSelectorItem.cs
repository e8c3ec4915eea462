/*
 * Represents one selectable entry that keeps separate default and selected values for background
 * color, text color and font size. The read-only BackgroundColor, TextColor and FontSize
 * properties return whichever set matches Selected. A Style passed to the constructor can override
 * any of the six values by setter property name. The three computed properties have no setters of
 * their own, so SetSelected and SetEnabled raise their change notifications by name to make bound
 * views read them again.
 */
using System;
using Xamarin.Forms;

namespace ralrovio
{
    public class StatisticalSelectorItem : SelectorItem
    {
        Color selectedBackgroundColor = Color.LightGray;
        public Color SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set
            {
                SetValue(ref selectedBackgroundColor, value);
            }
        }

        Color defaultBackgroundColor = Color.Transparent;
        public Color DefaultBackgroundColor
        {
            get { return defaultBackgroundColor; }
            set
            {
                SetValue(ref defaultBackgroundColor, value);
            }
        }

        Color selectedTextColor = Color.Black;
        public Color SelectedTextColor
        {
            get { return selectedTextColor; }
            set
            {
                SetValue(ref selectedTextColor, value);
            }
        }

        Color defaultTextColor = Color.Black;
        public Color DefaultTextColor
        {
            get { return defaultTextColor; }
            set
            {
                SetValue(ref defaultTextColor, value);
            }
        }

        float defaultFontSize = 14f;
        public float DefaultFontSize
        {
            get { return defaultFontSize; }
            set
            {
                SetValue(ref defaultFontSize, value);
            }
        }

        float selectedFontSize = 16f;
        public float SelectedFontSize
        {
            get { return selectedFontSize; }
            set
            {
                SetValue(ref selectedFontSize, value);
            }
        }

        /// <summary>
        /// Changing Selected alone would not refresh bindings on the computed properties, so the
        /// three dependent names are announced right after it.
        /// </summary>
        public void SetSelected(bool sel)
        {
            Selected = sel;
            OnPropertyChanged("TextColor");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("FontSize");
        }

        /// <summary>
        /// Raises the same three notifications as SetSelected, although the computed properties
        /// read only Selected.
        /// </summary>
        public void SetEnabled(bool en)
        {
            Enabled = en;
            OnPropertyChanged("TextColor");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("FontSize");
        }

        /// <summary>
        /// Id and Name go to the base constructor and are assigned again here. The item starts
        /// unselected and enabled, and the style is applied last so its setters override the field
        /// initial values.
        /// </summary>
        public StatisticalSelectorItem(int _id, string _name, Style _style = null)
            : base(_id, _name)
        {

            Id = _id;
            Name = _name;
            Selected = false;
            Enabled = true;

            ApplyStyle(_style);
        }

        /// <summary>
        /// Setters are matched by exact, case-sensitive property name, unknown names are skipped,
        /// and when a name appears twice the later setter wins. A null style leaves the defaults: a
        /// light gray selected background and a transparent default one, black text, and font size
        /// 16 when selected and 14 otherwise.
        /// </summary>
        private void ApplyStyle(Style _style)
        {

            if (_style != null)
            {
                foreach (Setter setter in _style.Setters)
                {
                    string propertyName = setter.Property.PropertyName;

                    if (String.Compare(propertyName, "SelectedBackgroundColor") == 0)
                    {
                        SelectedBackgroundColor = (Color)setter.Value;
                    }
                    else if (String.Compare(propertyName, "SelectedTextColor") == 0)
                    {
                        SelectedTextColor = (Color)setter.Value;
                    }
                    else if (String.Compare(propertyName, "SelectedFontSize") == 0)
                    {
                        // The value is unboxed, so it must be a boxed float; a boxed double or int
                        // here throws InvalidCastException.
                        SelectedFontSize = (float)setter.Value;
                    }
                    else if (String.Compare(propertyName, "DefaultBackgroundColor") == 0)
                    {
                        DefaultBackgroundColor = (Color)setter.Value;
                    }
                    else if (String.Compare(propertyName, "DefaultTextColor") == 0)
                    {
                        DefaultTextColor = (Color)setter.Value;
                    }
                    else if (String.Compare(propertyName, "DefaultFontSize") == 0)
                    {
                        DefaultFontSize = (float)setter.Value;
                    }
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return !Selected ? DefaultBackgroundColor : SelectedBackgroundColor;
            }
        }

        public Color TextColor
        {
            get
            {
                return !Selected ? DefaultTextColor : SelectedTextColor;
            }
        }

        public float FontSize
        {
            get
            {
                return !Selected ? DefaultFontSize : SelectedFontSize;
            }
        }
    }
}
