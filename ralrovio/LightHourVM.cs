/*
 * Holds the display state of one light-hour item for data binding: a reference id, a label, an
 * image key, a state count with the current state, and enabled and selected flags.
 */
using System.Windows.Input;

namespace ralrovio {
    public class LightHourVM : BaseViewModel {
        public int RefId;
        string imageKey;
        public string ImageKey {
            get { return imageKey; }
            set { SetValue(ref imageKey, value); }
        }

        int states;
        public int States {
            get { return states; }
            set { SetValue(ref states, value); }
        }

        int currState;
        public int CurrState {
            get { return currState; }
            // Unlike the other setters, this one passes the property name and an extra true flag
            // to SetValue, whose effect is defined in BaseViewModel.
            set { SetValue(ref currState, value, "CurrState" , true); }
        }

        bool isEnabled;
        public bool IsEnabled {
            get { return isEnabled; }
            set { SetValue(ref isEnabled, value); }
        }

        string lbl;
        public string Label {
            get { return lbl; }
            set { SetValue(ref lbl, value); }
        }

        bool isSelected = false;
        public bool IsSelected {
            get { return isSelected; }
            set { SetValue(ref isSelected, value); }
        }

        public ICommand OnLightHourUpInsideCommand;


        /// <summary>
        /// Assigns through the properties rather than the fields, so each value passes through
        /// SetValue; en and isSel default to enabled and unselected.
        /// </summary>
        public LightHourVM(int refId, string label, string imgKey, int nStates, int curr, bool en = true, bool isSel = false) { 
            RefId = refId;
            Label = label;
            ImageKey = imgKey;
            States = nStates;
            CurrState = curr;
            IsEnabled = en;
            IsSelected = isSel;
        }
    }
    
}
