/*
 * A picker entry that holds its colours and font sizes for the default, selected and disabled
 * states, and exposes the values for its current state. The constructor can override the built-in
 * defaults from a Xamarin.Forms Style. SetSelected and SetEnabled change the state and raise
 * property-changed events for the computed TextColor, BackgroundColor and FontSize, so bindings
 * read them again.
 */
using System;
using Xamarin.Forms;

namespace ralrovio
{
    public class SettingsSelectorItem : SelectorItem
    {


        /// <summary>
        /// Starts unselected and enabled. The style is applied last, so its setters replace the
        /// field defaults below.
        /// </summary>
        public SettingsSelectorItem(int _id, string _name, Style _style = null) : base (_id, _name)
        {
            this.Id = _id;
            this.Name = _name;
            this.Selected = false;
            this.Enabled = true;
            ApplyStyle(_style);
        }



        /// <summary>
        /// Setters are matched by property name against the eight style properties; a setter with
        /// any other name is skipped.
        /// </summary>
        private void ApplyStyle(Style _style)
        {
            if (_style != null)
            {
                foreach (var setter in _style.Setters)
                {
                    String propertyName = setter.Property.PropertyName;

                    if (propertyName.CompareTo("SelectedBackgroundColor") == 0)
                    {
                        this.SelectedBackgroundColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("SelectedTextColor") == 0)
                    {
                        this.SelectedTextColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("SelectedFontSize") == 0)
                    {
                        // Font size setters are unboxed straight to float, so a setter value of
                        // any other type, such as a double, throws InvalidCastException.
                        this.SelectedFontSize = (float)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("DefaultBackgroundColor") == 0)
                    {
                        this.DefaultBackgroundColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("DefaultTextColor") == 0)
                    {
                        this.DefaultTextColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("DefaultFontSize") == 0)
                    {
                        this.DefaultFontSize = (float)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("DisabledBackgroundColor") == 0)
                    {
                        this.DisabledBackgroundColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                    else if (propertyName.CompareTo("DisabledTextColor") == 0)
                    {
                        this.DisabledTextColor = (Xamarin.Forms.Color)setter.Value;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults: light grey backgrounds for selected and disabled, a transparent normal
        /// background, black text, grey disabled text, and font sizes of 14 and 16.
        /// </summary>
        private Xamarin.Forms.Color selectedBackgroundColor = Xamarin.Forms.Color.LightGray;
        public Xamarin.Forms.Color SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set { SetValue(ref selectedBackgroundColor, value); }
        }

        private Xamarin.Forms.Color disabledBackgroundColor = Xamarin.Forms.Color.LightGray;
        public Xamarin.Forms.Color DisabledBackgroundColor
        {
            get { return disabledBackgroundColor; }
            set { SetValue(ref disabledBackgroundColor, value); }
        }

        private Xamarin.Forms.Color defaultBackgroundColor = Xamarin.Forms.Color.Transparent;
        public Xamarin.Forms.Color DefaultBackgroundColor
        {
            get { return defaultBackgroundColor; }
            set { SetValue(ref defaultBackgroundColor, value); }
        }

        private Xamarin.Forms.Color selectedTextColor = Xamarin.Forms.Color.Black;
        public Xamarin.Forms.Color SelectedTextColor
        {
            get { return selectedTextColor; }
            set { SetValue(ref selectedTextColor, value); }
        }

        private Xamarin.Forms.Color disabledTextColor = Xamarin.Forms.Color.Gray;
        public Xamarin.Forms.Color DisabledTextColor
        {
            get { return disabledTextColor; }
            set { SetValue(ref disabledTextColor, value); }
        }

        private Xamarin.Forms.Color defaultTextColor = Xamarin.Forms.Color.Black;
        public Xamarin.Forms.Color DefaultTextColor
        {
            get { return defaultTextColor; }
            set { SetValue(ref defaultTextColor, value); }
        }

        private float defaultFontSize = 14;
        public float DefaultFontSize 
        { 
            get { return defaultFontSize; }
            set { SetValue(ref defaultFontSize, value); }
        }

        private float selectedFontSize = 16;
        public float SelectedFontSize
        {
            get { return selectedFontSize; }
            set { SetValue(ref selectedFontSize, value); }
        }

        /// <summary>
        /// The three events are raised by name because these computed properties have no setters
        /// that could raise them.
        /// </summary>
        public void SetSelected(bool sel)
        {
            this.Selected = sel;
            OnPropertyChanged("TextColor");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("FontSize");
        }

        public void SetEnabled(bool en)
        {
            this.Enabled = en;
            OnPropertyChanged("TextColor");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("FontSize");
        }

        /// <summary>
        /// Checks Enabled before Selected, so a disabled item shows the disabled colour even when
        /// it is selected.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                if (!Enabled)
                    return DisabledBackgroundColor;

                if (!Selected)
                    return DefaultBackgroundColor;

                return SelectedBackgroundColor;
            }
        }

        public Xamarin.Forms.Color TextColor
        {
            get
            {
                if (!Enabled)
                    return DisabledTextColor;

                if (!Selected)
                    return DefaultTextColor;

                return SelectedTextColor;
            }
        }

        /// <summary>
        /// Does not check Enabled, so a disabled item that is selected still uses SelectedFontSize.
        /// </summary>
        public float FontSize
        {
            get
            {
                if (!Selected)
                    return DefaultFontSize;

                return SelectedFontSize;
            }
        }
    }
}
