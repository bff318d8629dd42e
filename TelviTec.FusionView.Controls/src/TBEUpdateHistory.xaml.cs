/*
 * Shows the update history of one camera at a time in a single shared window that is created on
 * first use and then reused. The Camera setter sets the title and loads the history panel, or
 * hides the window when given null. Closing the window cancels the close and collapses it instead,
 * so Show only has to make it visible again. The panel's filter is set up on first render and
 * again each time the window becomes visible, and the panel's upload result is passed on to this
 * window's subscribers.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls {
  public partial class TBEUpdateHistory : Window {

    private static TBEUpdateHistory _me;

    public static TBEUpdateHistory Me {
      get {
        // Locking on the type makes concurrent first calls create just one instance.
        lock (typeof(TBEUpdateHistory)) {
          if (_me == null) {
            _me = new TBEUpdateHistory();
          }

          return _me;
        }
      }
    }


    public UICamera Camera {
      set {
        if (value == null) {
          // A null camera hides the window instead of loading the panel; on_Close does nothing if
          // the window has not loaded yet.
          on_Close(null, null);
          return;
        }

        Title = UIText.Format("TBEHistoryTitle", value.Name);

        xHistoryPanel.Init(value);
      }
    } // Camera


    private TBEUpdateHistory()
      : base() {
      InitializeComponent();
      Owner = MiscUtils.ApplicationWindow;  // so we get the subdued appearance when it's active and "activated"

      xHistoryPanel.EventMetadataFilterUploaded += on_EventMetadataFilterUploaded;

      ContentRendered += on_ContentRendered;
    } // Constructor

    public void Show() {
      // A loaded window was collapsed by on_Closing rather than closed, so changing Visibility
      // brings it back without calling Window.Show again.
      if (IsLoaded) {
        Visibility = Visibility.Visible;
      }
      else {
        base.Show();
      }
    } // Show


    public void SaveAndUploadTrainingXml(string xml) {
      xHistoryPanel.SaveAndUploadTrainingXml(xml);
    } // SaveAndUploadTrainingXml


    private void on_ContentRendered(object sender, EventArgs e) {
      xHistoryPanel.InitFilter();
      // This is subscribed only after the first render, so the first showing does not run
      // InitFilter twice.
      IsVisibleChanged += on_IsVisibleChanged;
    } // on_ContentRendered


    private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (IsVisible) {
        xHistoryPanel.InitFilter();
      }
    }


    private void on_Close(object sender, RoutedEventArgs e) {
      if (IsLoaded) {
        Visibility = Visibility.Collapsed;
      }
    } // on_Close


    public event GenericEventHandler<bool> EventMetadataFilterUploaded;

    private void on_EventMetadataFilterUploaded(bool success) {
      EventsHelper.Fire(EventMetadataFilterUploaded, success);
    } // on_EventMetadataFilterUploaded


    private void on_Closing(object sender, CancelEventArgs e) {
      // Cancelling keeps the shared instance alive, so Me keeps returning a window that can be
      // shown again.
      e.Cancel = true;
      Visibility = Visibility.Collapsed;
    } // on_Closing
  }


}
