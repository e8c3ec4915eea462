/*
 * Shows a busy overlay that binds its XAML to itself, with two optional messages and an optional
 * cancel button. ShowWaitBar sets visibility, running state, both messages and the cancel callback
 * at once, while UpdateWaitBar changes only the messages. A null message is reported as hidden
 * through the derived IsTotalVisible and IsPartialVisible properties.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ralrovio
{
    public partial class WaitingView : StackLayout, INotifyPropertyChanged
    {
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
                // Raising the change notification is what makes bound elements refresh.
                OnPropertyChanged(nameof(IsRunning));
            }
        }
        bool _isRunning;

        public string TotalText
        {
            get { return _totalText; }
            set
            {
                _totalText = value;
                OnPropertyChanged(nameof(TotalText));
                // IsTotalVisible is computed from TotalText, so its change must be raised here
                // too, or bindings to it would keep the old value.
                OnPropertyChanged(nameof(IsTotalVisible));
            }
        }
        public bool IsTotalVisible
        {
            get { return this.TotalText != null; }
        }
        string _totalText;

        public string PartialText
        {
            get { return _partialText; }
            set
            {
                _partialText = value;
                OnPropertyChanged(nameof(PartialText));
                // Same reason as for TotalText: IsPartialVisible depends on PartialText.
                OnPropertyChanged(nameof(IsPartialVisible));
            }
        }
        string _partialText;
        public bool IsPartialVisible
        {
            get { return this.PartialText != null; }
        }
        public bool IsCancelBtnVisible
        {
            get
            {
                return _isCancelBtnVisible;
            }
            set
            {
                _isCancelBtnVisible = value;
                OnPropertyChanged(nameof(IsCancelBtnVisible));
            }
        }
        bool _isCancelBtnVisible;

        Action CancelAction;

        public WaitingView()
        {
            InitializeComponent();
            // The view is its own binding source, so the XAML binds directly to these properties.
            this.BindingContext = this;
            IsVisible = false;
            IsRunning = false;
            IsCancelBtnVisible = false;
            this.TotalText = null;
            this.PartialText = null;
        }

        public void ShowWaitBar(bool bVis, string total_msg, string partial_msg, Action cancel_callback = null)
        {
            IsVisible = bVis;
            IsRunning = bVis;
            // Passing false still replaces the messages and callback, so hiding with nulls also
            // clears them.
            this.TotalText = total_msg;
            this.PartialText = partial_msg;
            this.CancelAction = cancel_callback;
            // For example, ShowWaitBar(true, "Loading", null) shows the total message and hides
            // the partial message and the cancel button.
            this.IsCancelBtnVisible = cancel_callback != null;
        }
        /// <summary>
        /// WaitBar表示中のメッセージのみ更新する
        /// </summary>
        public void UpdateWaitBar(string total_msg, string partial_msg)
        {
            this.TotalText = total_msg;
            this.PartialText = partial_msg;
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            // With no callback stored, a click does nothing.
            this.CancelAction?.Invoke();
        }
    }
}
