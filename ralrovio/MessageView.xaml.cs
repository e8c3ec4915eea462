/*
 * Shows a hidden-by-default message panel with a title, a text, and optional OK and Cancel
 * buttons. ShowMessage stores the texts, the callbacks and the auto-hide flag. Each property
 * setter raises change notifications that the XAML bindings read. A click handler logs the click,
 * optionally hides the panel through AppState, and then runs the stored callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.ComponentModel;

using ralrovio.Utils;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MessageView : StackLayout, INotifyPropertyChanged
    {
        private string _titleText;
        private string _messageText;
        /// <summary>
        /// A null button text hides that button, because the visibility properties test for null.
        /// </summary>
        private string _okBtnText;
        
        // callback to parent for possible notification
        private Action OkAction;
        private string _cancelBtnText;
        private Action CancelAction;

        /// <summary>
        /// Chooses whether a click hides the panel before running the callback; ShowMessage sets
        /// this flag on every call.
        /// </summary>
        bool bAutoHide = false;
        public string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        public string OkButtonText
        {
            get { return _okBtnText; }
            set
            {
                _okBtnText = value;
                OnPropertyChanged(nameof(OkButtonText));
                // IsOkBtnVisible depends on _okBtnText, so its binding has to be notified here as
                // well.
                OnPropertyChanged(nameof(IsOkBtnVisible));
            }
        }
        public bool IsOkBtnVisible { get { return _okBtnText != null; }   }

        public string CancelButtonText
        {
            get { return _cancelBtnText; }
            set
            {
                _cancelBtnText = value;
                OnPropertyChanged(nameof(CancelButtonText));
                OnPropertyChanged(nameof(IsCancelBtnVisible));

            }
        }

        public bool IsCancelBtnVisible { get { return _cancelBtnText != null; } }

        public MessageView()
        {
            InitializeComponent();
            // The view binds to itself, so XAML bindings resolve against the properties of this
            // class.
            this.BindingContext = this;
            IsVisible = false;

            // Assigning null clears all text and hides both buttons.
            TitleText = null;
            MessageText = null;
            OkButtonText = null;
            CancelButtonText = null;
        }

        /// <summary>
        /// Passing a null ok or cancel text leaves that button hidden. For example,
        /// ShowMessage(true, "T", "M", "OK", f, null) shows only an OK button.
        /// </summary>
        public void ShowMessage(bool bVis, string title, string msg, string ok, Action ok_callback, string cancel, Action cancel_callback=null, bool bAutoHide= true)
        {
            IsVisible = bVis;
            TitleText = title;
            MessageText = msg;

            OkButtonText = ok;
            OkAction = ok_callback;

            CancelButtonText = cancel;
            CancelAction = cancel_callback;

            this.bAutoHide = bAutoHide;

        }

        void OkClicked(object sender, EventArgs e)
        {
            LOGUtils.Log("MessageView", (MessageText != null ? MessageText : "empty msg") + " -> Ok clicked", AppDef.VerbI, true);

            // The callback is copied first, so the one present at click time still runs if the
            // hide step changes OkAction.
            Action action = OkAction;

            // Hiding goes through AppState rather than setting IsVisible here, so the shared state
            // stays in step; it comes before the callback, which may itself open a new message.
            if (bAutoHide)
                AppState.State.ShowMessageView(false, null, null, null, null, null, null, true);

            action?.Invoke();
        }

        void CancelClicked(object sender, EventArgs e)
        {
            LOGUtils.Log("MessageView", (MessageText != null ? MessageText : "empty msg") + " -> Cancel clicked", AppDef.VerbI, true);

            Action action = CancelAction;

            if (bAutoHide)
                AppState.State.ShowMessageView(false, null, null, null, null, null, null, true);

            // A null callback means the click only logs and, when auto-hide is set, hides the
            // panel.
            action?.Invoke();
        }
    }
}
