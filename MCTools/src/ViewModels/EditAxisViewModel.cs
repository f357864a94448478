/*
 * Edits a chart axis's minimum and maximum live and can undo the change. The constructor copies
 * the current limits into a separate LinearAxis used only as storage. An infinite limit counts as
 * auto-size, and in that case the shown limit is seeded from ActualRange. Setters write straight
 * to the edited axis, so the chart follows every change, and RestoreInitialValues puts the copied
 * limits back. OK sets SaveParameters before closing; Cancel closes with it still false and
 * restores nothing itself.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace MCTools.ViewModels
{
    public class EditAxisViewModel : ViewModelBase
    {
        /// <summary>
        /// Gap that MaximumMinimumValue and MinimumMaximumValue keep from the opposite limit.
        /// </summary>
        private const double MINIMUM_LIMIT_DIFFERENCE = 1;
        private RadWindow _window;
        private bool _isMaximumAutoSizeActive;
        private bool _isMinimumAutoSizeActive;
        private LinearAxis _originalLinearAxisValues;
        private LinearAxis _editedLinearAxis;
        private double _dMaximumLimit;
        private double _dMinimumLimit;
        private bool _saveParameters;

        public EditAxisViewModel(LinearAxis editedLinearAxis)
        {
            this._editedLinearAxis = editedLinearAxis;
            this._originalLinearAxisValues = new LinearAxis()
            {
                Maximum = this._editedLinearAxis.Maximum,
                Minimum = this._editedLinearAxis.Minimum
            };

            // PositiveInfinity on Maximum and NegativeInfinity on Minimum mean auto-size. For
            // example, Maximum = +∞ with ActualRange 0..250 shows 250 as the maximum limit.
            this._isMaximumAutoSizeActive = this._editedLinearAxis.Maximum == Double.PositiveInfinity;
            this._isMinimumAutoSizeActive = this._editedLinearAxis.Minimum == Double.NegativeInfinity;
            this._dMaximumLimit = this._isMaximumAutoSizeActive ? this._editedLinearAxis.ActualRange.Maximum : this._editedLinearAxis.Maximum;
            this._dMinimumLimit = this._isMinimumAutoSizeActive ? this._editedLinearAxis.ActualRange.Minimum : this._editedLinearAxis.Minimum;
            this.OnPropertyChanged("IsMaximumAutoSizeActive");
            this.OnPropertyChanged("IsMinimumAutoSizeActive");
            this.OnPropertyChanged("MaximumLimit");
            this.OnPropertyChanged("MinimumLimit");
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);

            this._saveParameters = false;
        }

        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                this.OnPropertyChanged("Window");
            }
        }

        public bool IsMinimumAutoSizeActive
        {
            get { return this._isMinimumAutoSizeActive; }
            set 
            {
                this._isMinimumAutoSizeActive = value;
                // Turning auto-size off writes the stored limit to the axis, so a value seeded
                // from ActualRange becomes the fixed limit.
                this._editedLinearAxis.Minimum = this._isMinimumAutoSizeActive ? Double.NegativeInfinity : this.MinimumLimit;
                this.OnPropertyChanged("IsMinimumAutoSizeActive");
                this.OnPropertyChanged("MinimumMaximumValue");
            }
        }

        public bool IsMaximumAutoSizeActive
        {
            get { return this._isMaximumAutoSizeActive; }
            set
            {
                this._isMaximumAutoSizeActive = value;
                this._editedLinearAxis.Maximum = this._isMaximumAutoSizeActive ? Double.PositiveInfinity : this.MaximumLimit;
                this.OnPropertyChanged("IsMaximumAutoSizeActive");
                this.OnPropertyChanged("MaximumMinimumValue");
            }
        }

        public double MaximumLimit
        {
            get { return _dMaximumLimit; }
            set
            {
                _dMaximumLimit = value;
                // While auto-size is on, a new value is only stored; it reaches the axis when
                // auto-size is switched off.
                if (!this.IsMaximumAutoSizeActive)
                    this._editedLinearAxis.Maximum = this._dMaximumLimit;
                this.OnPropertyChanged("MaximumLimit");
                this.OnPropertyChanged("MaximumMinimumValue");
            }
        }
        public double MinimumLimit
        {
            get { return _dMinimumLimit; }
            set
            {
                _dMinimumLimit = value;
                if (!this.IsMinimumAutoSizeActive)
                    this._editedLinearAxis.Minimum = this._dMinimumLimit;
                this.OnPropertyChanged("MinimumLimit");
                this.OnPropertyChanged("MinimumMaximumValue");
            }
        }

        public double MaximumMinimumValue
        {
            // Derived from the opposite limit: MaximumLimit 100 gives 99, and the result is
            // PositiveInfinity while auto-size is on.
            get { return this.IsMaximumAutoSizeActive ? Double.PositiveInfinity : this.MaximumLimit - MINIMUM_LIMIT_DIFFERENCE; }
        }

        public double MinimumMaximumValue
        {
            // Mirror of MaximumMinimumValue: MinimumLimit -5 gives -4, and the result is
            // NegativeInfinity under auto-size.
            get { return this.IsMinimumAutoSizeActive ? Double.NegativeInfinity : this.MinimumLimit + MINIMUM_LIMIT_DIFFERENCE; }
        }

        public bool SaveParameters
        {
            get { return _saveParameters; }
        }

        /// <summary>
        /// Writes both copied limits back, infinities included, so auto-size returns too. The flags
        /// and stored limits in this view model are not reset.
        /// </summary>
        public void RestoreInitialValues()
        {
            this._editedLinearAxis.Maximum = this._originalLinearAxisValues.Maximum;
            this._editedLinearAxis.Minimum = this._originalLinearAxisValues.Minimum;
        }

        public ICommand OkCommand { get; private set; }

        public void OnOk(object arg)
        {
            // _window must be set before either command runs; SaveParameters stays true from here
            // on.
            this._saveParameters = true;
            this._window.Close();
        }
        public ICommand CancelCommand { get; private set; }

        public void OnCancel(object arg)
        {
            this._window.Close();
        }

    }
}
