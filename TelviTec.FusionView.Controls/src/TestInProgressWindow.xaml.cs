/*
 * Shows a progress window that starts a caller-supplied test once its content has rendered and
 * closes when the caller reports back through OnEventTestCompleted. The progress bar advances on
 * each ten-second pulse until then. After closing, Success and Error tell the caller the outcome;
 * Success stays false if no test function was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using Misc = TelviTec.FusionView.UISupport.Misc;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for TestInProgressWindow.xaml
    /// </summary>
    public partial class TestInProgressWindow : Window
    {
        public TestInProgressWindow(string title, string progressText, GenericEventHandler<object> startTestFunction, object parameter)
        {
            InitializeComponent();

            this.Title = title;
            this.xProgressLabel.Text = progressText;
            _startTestFunction = startTestFunction;
            _parameter = parameter;
        }


        public CyvitixError Error
        {
            get
            {
                return _error;
            }
        }


        public bool Success
        {
            get
            {
                return _success;
            }
        }


        private void on_ContentRendered(object sender, EventArgs e)
        {
            if (_startTestFunction == null)
            {
                Close();
            }
            else
            {
                // Start is delayed 500 and the pulse handler is subscribed before the test
                // function runs.
                MiscUtils.DoAfterMilliseconds
                (
                    500, 
                    delegate
                    {
                        this.xProgress.Value = 5;
                        Pulse.EventTenSeconds += new GenericEventHandler (this.on_PulseEventTenSeconds);
                        _startTestFunction(_parameter);
                    }
                );
            }
        }


        void on_PulseEventTenSeconds()
        {
            // Each pulse adds 100/11, about 9.09; starting from 5, ten pulses reach about 95.9.
            xProgress.Value = xProgress.Value + 10 * 10.0 / 11.0;
        }


        public void OnEventTestCompleted(CyvitixError err)
        {
            // A null error means success; any non-null error leaves Success false.
            _error = err;
            if (err == null)
            {
                _success = true;
            }

            Close();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            Pulse.EventTenSeconds -= new GenericEventHandler(this.on_PulseEventTenSeconds);
        }


        CyvitixError _error = null;
        bool _success = false;
        GenericEventHandler<object> _startTestFunction;
        object _parameter;
    }
}
