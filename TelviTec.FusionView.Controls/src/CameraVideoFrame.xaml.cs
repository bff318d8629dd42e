/*
 * Runs the camera video settings page. It hands the settings manager to six sub-pages and, for
 * megapixel cameras, shows the Nethra pair in place of the basic/advanced pair. Init, Finish and
 * ApplyChanges go only to whichever pair matches the camera type. Each time the control becomes
 * visible, it takes over the shared video player and starts a live preview. Restoring imager
 * defaults reloads settings from the camera; for megapixel cameras this runs on a background
 * thread while input is blocked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	public partial class CameraVideoFrame : SettingsControl
	{
		/// <summary>
		/// Static, so it is shared by every instance; it is read on each visibility change and,
		/// together with administrator rights on the camera, decides whether the special toggle
		/// appears.
		/// </summary>
		public static bool UserCanSeeCameraImageSpecial = false;
		private VideoPlayer _videoPlayer;
		#region Constructor
		public CameraVideoFrame()
		{
			_log.WriteVerbose("CameraVideoFrame: constructor");
			base.EventFirstLoaded += on_Imager_EventFirstLoaded;

			InitializeComponent();
			Background = Brushes.Transparent;

			_subPages.Add(xBasicSettings);
			_subPages.Add(xAdvancedSettings);
			_subPages.Add(xNethraSettings);
			_subPages.Add(xNethraAdvancedSettings);
			_subPages.Add(xSpecialSettings);
			_subPages.Add(xMotorizedFocusZoom);

			// The preview player is attached only from this handler, so nothing plays until the
			// page is actually shown.
			this.IsVisibleChanged += onIsVisibleChanged;
		}
		#endregion

		#region SettingsControl overrides
		public override CameraSettingsManager SettingsManager
		{
			set
			{
				base.SettingsManager = value;

				xBasicSettings.SettingsManager = value;
				xAdvancedSettings.SettingsManager = value;
				xNethraSettings.SettingsManager = value;
				xNethraAdvancedSettings.SettingsManager = value;
				xSpecialSettings.SettingsManager = value;
				xMotorizedFocusZoom.SettingsManager = value;

				// Only the megapixel case changes labels and visibilities here; otherwise the
				// basic and advanced pages keep whatever visibility they already have.
				if (_settingsMgr.IsCameraMegapixel)
				{
					BasicsToggle.Content = UIText.Get("VideoSettingsPage1");
					AdvancedToggle.Content = UIText.Get("VideoSettingsPage2");

					xBasicSettings.Visibility = Visibility.Collapsed;
					xAdvancedSettings.Visibility = Visibility.Collapsed;

					xNethraSettings.Visibility = Visibility.Visible;
					xNethraAdvancedSettings.Visibility = Visibility.Visible;
				}

				// Either a motorized focus or a motorized zoom is enough to offer the motorized
				// page.
				if (_currentCamera.HasMotorizedFocus || _currentCamera.HasMotorizedZoom)
				{
					xMotorizedToggle.Visibility = Visibility.Visible;
				}
				else
				{
					xMotorizedToggle.Visibility = Visibility.Collapsed;
				}

				// The restore-default button is enabled only if the security manager grants
				// permission 256L for this camera's ID.
				Misc.Enable(btnImagerDefault, SecurityManager.GetInstance().IsAllowed(256L, _currentCamera.ID));

				_log.WriteVerbose("CameraVideoFrame: initialization done.");
				_pageName = UIText.Get("VideoPage");
			}
		}

		/// <summary>
		/// The special and motorized pages are never initialized, finished or applied through this
		/// class; only the pair for the camera type is.
		/// </summary>
		public override void Init()
		{
			if (_settingsMgr.IsCameraMegapixel)
			{
				xNethraSettings.Init();
				xNethraAdvancedSettings.Init();
			}
			else
			{
				xBasicSettings.Init();
				xAdvancedSettings.Init();
			}
		}

		public override void Finish()
		{
			if (_settingsMgr.IsCameraMegapixel)
			{
				xNethraSettings.Finish();
				xNethraAdvancedSettings.Finish();
			}
			else
			{
				xBasicSettings.Finish();
				xAdvancedSettings.Finish();
			}
		}

		public override void ApplyChanges()
		{
			if (_settingsMgr.IsCameraMegapixel)
			{
				xNethraSettings.ApplyChanges();
				xNethraAdvancedSettings.ApplyChanges();
			}
			else
			{
				xBasicSettings.ApplyChanges();
				xAdvancedSettings.ApplyChanges();
			}
		}

		/// <summary>
		/// A page that matches none of these branches leaves every toggle unchanged.
		/// </summary>
		public override void ShowPage(SettingsControl page)
		{
			if (page == xBasicSettings || page == xNethraSettings)
			{
				BasicsToggle.IsChecked = true;
			}
			else if (page == xAdvancedSettings)
			{
				AdvancedToggle.IsChecked = true;
			}
			else if (page == xSpecialSettings)
			{
				xSpecialToggle.IsChecked = true;
			}
			else if (page == xMotorizedFocusZoom)
			{
				xMotorizedToggle.IsChecked = true;
			}
		}
		#endregion
		#region Private Functions
		private void useVideoPlayer()
		{
			// The player is one shared instance, and a WPF element can have only one parent, so it
			// must be removed from its previous container before being added here.
			_videoPlayer = CameraSettings.TheVideoPlayer;
			if (CameraSettings.TheVideoPlayerContainer != null)
			{
				CameraSettings.TheVideoPlayerContainer.Children.Remove(CameraSettings.TheVideoPlayer);
			}
			CameraSettings.TheVideoPlayerContainer = xPreviewLive;
			xPreviewLive.Children.Add(_videoPlayer);
			_videoPlayer.SetSize(xPreviewLive.Width, xPreviewLive.Height);
			_videoPlayer.Background = new SolidColorBrush(Colors.Transparent);
			_videoPlayer.PreparePlayer(_currentCamera, true);
			_videoPlayer.SizeInQcif = 2;

			// The handler ignores its arguments, so passing nulls simply starts the stream for the
			// current preview selection.
			on_xPreviewType_SelectionChanged(null, null);

			_videoPlayer.IsControllingPTZ = false;
			// PTZ cameras get a non-zoomable player; all others can zoom.
			if (_currentCamera.IsPtz)
			{
				_videoPlayer.IsZoomable = false;
			}
			else
			{
				_videoPlayer.IsZoomable = true;
			}
		}
		#endregion
		#region UI Event Handlers
		#region Other Event Handlers
		void on_Imager_EventFirstLoaded()
		{
			_log.WriteVerbose("CameraVideoFrame: on_Imager_EventFirstLoaded");
			_log.WriteVerbose("CameraVideoFrame: on_Imager_EventFirstLoaded: done.");
		}

		private void onIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			_log.WriteVerbose("CameraVideoFrame: onIsVisibleChanged");

			// Runs on both show and hide, before the visibility check.
			UpdateChangedStatus();

			if (IsVisible)
			{
				// The special toggle is only ever made visible here and never collapsed, so once
				// shown it stays shown.
				if (UserCanSeeCameraImageSpecial &&
					SecurityManager.GetInstance().IsAdministratorOnCamera(_currentCamera.ID))
				{
					xSpecialToggle.Visibility = Visibility.Visible;
				}
				useVideoPlayer();
			}
			_log.WriteVerbose("CameraVideoFrame: onIsVisibleChanged: done.");
		}
		#endregion

		private void on_RestoreImagerDefault(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("RestoreImageDefault");

			CyvitixError error;
			// On failure, the returned error is shown in a message box and nothing is reloaded.
			if (_settingsMgr.ResetImagerToDefault(out error))
			{
				if (_currentCamera.IsMegapixel)
				{
					// Captured by both lambdas: the worker sets it, and the completion callback
					// reads it.
					bool ok = false;

					// The hider and the disabled elements block input during the reload; the
					// completion callback restores both whatever the outcome.
					if (_hider != null)
					{
						_hider.Visibility = Visibility.Visible;
					}

					if (_elementsToDisable != null)
					{
						foreach (UIElement uIElement in _elementsToDisable)
						{
							uIElement.IsEnabled = false;
						}
					}

					MiscUtils.DoThread("RestoreImageDefault", 99000
						, () =>
						{
							ok = xNethraSettings.LoadSettingsGroupFromCamera();
						}
						,
						 ex =>
						 {
							// The UI is refreshed only when there was no exception and the load
							// reported success; Apply is enabled only if the manager flags a video
							// reset.
							if (ex == null)
							{
								if (ok)
								{
									xNethraSettings.RefreshUI();
									xNethraAdvancedSettings.RefreshUI();
									if (_settingsMgr.WasVideoReset)
									{
										Misc.Enable(ApplyButton, true);
									}
								}
							}
							else
							{
							   Logger.GetInstance().WriteError("RestoreImageDefault failed: " + ex.Message);
							}

							if (_hider != null)
							{
								_hider.Visibility = Visibility.Hidden;
							}

							if (_elementsToDisable != null)
							{
								foreach (UIElement uIElement in _elementsToDisable)
								{
									uIElement.IsEnabled = true;
								}
							}
						}, System.Threading.ThreadPriority.BelowNormal);

					// The handler returns before the background reload finishes.
					return;
				}
				else
				{
					// For non-megapixel cameras, the reload and refresh run synchronously on the
					// UI thread.
					xBasicSettings.LoadSettingsGroupFromCamera();
					xAdvancedSettings.LoadSettingsGroupFromCamera();
					xBasicSettings.RefreshUI();
					xAdvancedSettings.RefreshUI();
					if (_settingsMgr.WasVideoReset)
					{
						Misc.Enable(ApplyButton, true);
					}
				}
			}
			else
			{
				CyvitixMessageBox.Show(error, false);
			}
		}

		private void on_xPreviewType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The player is null until the page has first been shown, so selection changes made
			// before then are ignored.
			if (_videoPlayer != null)
			{
				// The alarm item selects the high-resolution stream; any other selection uses the
				// low-resolution stream.
				if (xPreviewType.SelectedItem == xPreviewTypeAlarm)
				{
					_videoPlayer.PlayLiveUnlessAlreadyPlaying(_currentCamera.HiResLiveStreamURL);
				}
				else
				{
					_videoPlayer.PlayLiveUnlessAlreadyPlaying(_currentCamera.LoResLiveStreamURL);
				}
			}
		}
		#endregion
	}
}
