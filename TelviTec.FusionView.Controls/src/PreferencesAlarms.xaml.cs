/*
 * Keeps alarm preference values in fields seeded from the shared Config instance, shows them in
 * checkboxes, a combo box and a numeric spinner the first time the control becomes visible, and
 * copies later user edits back into those fields. Callers read the results through the properties;
 * nothing here writes back to Config. The _isInitialized flag separates the one-time setup from
 * later user edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
  public partial class PreferencesAlarms : UserControl
  {
    #region Private Data

    private bool _autoAckAlarms;
    private bool _preloadClips = true;
    private bool _livePopup;
    private bool _highQualityLivePopup;
    private bool _livePopupUnlessInRow;
    private int _livePopupMinimumTime = 10;

    /// <summary>
    /// Stays false until initControls has pushed every value into the controls; the guarded
    /// handlers ignore change events before then, so setup cannot overwrite the fields.
    /// </summary>
    private bool _isInitialized;
    private Config _config = Config.GetInstance();
    #endregion
    #region Constructor
    public PreferencesAlarms()
    {
      InitializeComponent();
      Background = Brushes.Transparent;

      _autoAckAlarms = _config.AutoAckAlarms;
      _preloadClips = _config.PreloadClips;

      _livePopup = _config.LivePopup;
      _highQualityLivePopup = _config.HighQualityLivePopup;
      _livePopupUnlessInRow = _config.LivePopupUnlessInRow;
      _livePopupMinimumTime = _config.LivePopupMinimumTime;
      ClipDownloadTimeout = _config.ClipDownloadTimeout;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Sets the flag only after every control holds its value; the minimum time is matched by its
    /// text, so 10 selects the combo entry "10".
    /// </summary>
    private void initControls()
    {
      xAutoAckAlarm.IsChecked = _autoAckAlarms;
      xPreloadClips.IsChecked = _preloadClips;

      xLivePopupOnAlarm.IsChecked = _livePopup;
      xHighQualityLivePopup.IsChecked = _highQualityLivePopup;
      xLivePopupUnlessInRow.IsChecked = _livePopupUnlessInRow;
      Misc.SetComboToString(xMinimumLivePopupTime, ""+_livePopupMinimumTime);

      xClipDownloadTimeout.Value = ClipDownloadTimeout;
      _isInitialized = true;
    }
    #endregion Private Methods

    #region Properties
    public bool AutoAckAlarms { get { return _autoAckAlarms; } }
    public bool PreloadClips { get { return _preloadClips; } }
    public bool LivePopupOnAlarm { get { return _livePopup; } }
    public bool HighQualityLivePopup { get { return _highQualityLivePopup; } }
    public bool LivePopupUnlessInRow { get { return _livePopupUnlessInRow; } }
    public int LivePopupMinimumTime { get { return _livePopupMinimumTime; } }
    public int ClipDownloadTimeout { get; set; }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Does the setup only once, on the first time the control becomes visible, then calls the live
    /// popup handler with null arguments so the options group is enabled to match the loaded
    /// checkbox.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (_isInitialized || !IsVisible)
        return;
      initControls();
      on_xLivePopupOnAlarm_Changed(null, null);
    }

    private void on_xAutoAckAlarms_Changed(object sender, RoutedEventArgs e)
    {
      _autoAckAlarms = xAutoAckAlarm.IsChecked.GetValueOrDefault();
    }

    /// <summary>
    /// Not guarded by the flag because setup calls it directly; the dependent popup options stay
    /// disabled while live popup is off.
    /// </summary>
    private void on_xLivePopupOnAlarm_Changed(object sender, RoutedEventArgs e)
    {
      _livePopup = xLivePopupOnAlarm.IsChecked.GetValueOrDefault();
      Misc.Enable(xLivePopupOnAlarmOptions, _livePopup);
    }

    private void on_xHighQualityLivePopup_Changed(object sender, RoutedEventArgs e)
    {
      if (_isInitialized)
        _highQualityLivePopup = xHighQualityLivePopup.IsChecked.GetValueOrDefault();
    }

    private void on_xLivePopupUnlessInRow_Changed(object sender, RoutedEventArgs e)
    {
      if (_isInitialized)
        _livePopupUnlessInRow = xLivePopupUnlessInRow.IsChecked.GetValueOrDefault();
    }

    /// <summary>
    /// Only a selected ComboBoxItem whose Content is a string is parsed, so "30" stores 30; any
    /// other selection leaves the field unchanged.
    /// </summary>
    private void on_xMinimumLivePopupTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_isInitialized)
      {
        var item = xMinimumLivePopupTime.SelectedItem as ComboBoxItem;
        if (item != null)
        {
          if (item.Content is string)
          {
            var str = item.Content as string;
            int.TryParse(str, out _livePopupMinimumTime);
          }
        }
      }
    }

    private void on_xPreloadClips_Changed(object sender, RoutedEventArgs e)
    {
      _preloadClips = xPreloadClips.IsChecked.GetValueOrDefault();
    }

    /// <summary>
    /// Reads the spinner's Value instead of using newValue.
    /// </summary>
    private void on_xClipDownloadTimeout_ValueChanged(NumericUpDown sender, int newValue)
    {
      ClipDownloadTimeout = xClipDownloadTimeout.Value;
    }

    #endregion
  }
}
