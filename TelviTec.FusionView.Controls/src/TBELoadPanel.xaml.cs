/*
 * Manages the locally stored analytics filter XML files for one camera and uploads the chosen one
 * through the web service wrapper. Init must supply the camera before InitFilter,
 * SaveAndUploadTrainingXml or the buttons do anything. Files live in the teach folder under the
 * camera's short id and "Knowledge", each named after the filter id with ':' replaced by '_'. Each
 * list item is a TextBlock whose text is "id|description", except index 0, which holds the factory
 * default text. Slow work runs through MiscUtils.DoThread, whose completion callback updates the
 * list and shows messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for TBELoadPanel.xaml
    /// </summary>
    public partial class TBELoadPanel : UserControl
    {
		UICamera _camera = null;
		static Logger _log = Logger.GetInstance();

 		/// <summary>
 		/// Raised after an upload from SaveAndUploadTrainingXml, with true on success and false on
 		/// failure.
 		/// </summary>
 		public event GenericEventHandler<bool> EventMetadataFilterUploaded;

		#region construction

		public TBELoadPanel()
		{
			InitializeComponent();
			this.Background = Brushes.Transparent;
		}

		public void Init( UICamera camera )
		{
			_camera = camera;
		}

		/// <summary>
		/// The worker lambda fills trainingFiles and currentId, and the completion lambda reads
		/// them afterwards to rebuild the list. Reading the camera's current filter also stores it
		/// as a local file, so it shows up in the folder scan.
		/// </summary>
		public void InitFilter()
		{
			xTrainingFilesList.Items.Clear();
			if (null == _camera)
				return;
			
			List<string> trainingFiles = new List<string>();
			string currentId = "";
			
			Window parent = Window.GetWindow(this);
			InfoMessageWindow.ShowMessageOnTop( UIText.Get("OperationIsInProgress")+"...", parent );

			MiscUtils.DoThread( "GetCurrentAnalyticsFilter", 60000,
			() =>
			{
				currentId = GetCurrentAnalyticsFilter( _camera );
				string knowledgeFolder = EnsureKnowledgeFolder(_camera);
				string[] fullFileNames = Directory.GetFiles(knowledgeFolder);
				if (fullFileNames != null)
				{
					foreach (string fileName in fullFileNames)
					{
						string baseName = Path.GetFileNameWithoutExtension(fileName);
						string description = GetIdAndDescriptionFromTrainingFile(fileName);
						string xx = description;
						string id = Util.Rip(ref xx, "|");
						string baseNameCleaned = id.Replace(":", "_");
						// A file is listed only if its name matches the id inside it, so "ab:12"
						// must be stored as "ab_12.xml"; renamed or copied files are logged and
						// skipped.
						if (baseName == baseNameCleaned )
							trainingFiles.Add(description);
						else
						{
							_log.WriteError("TBELoadPanel.Init camera {0}.  File {1} contains id: '{2}'",
								_camera.NameForLog, fileName, id);
						}
					}
				}
				// The sort is on the whole "id|description" text, so entries are ordered by id
				// first.
				trainingFiles.Sort();
			},
			(ex) =>
			{
				InfoMessageWindow.CloseMessage();
				if (ex == null)
				{
					xTrainingFilesList.Items.Clear();
					addFilterDescription( UIText.Get("TBEFactoryDefault") );
					// Index i+1 is used because the factory default entry takes index 0; with
					// sorted entries "A|x" and "B|y" and current id "B", index 2 is selected.
					for( int i=0; i<trainingFiles.Count; i++ )
					{ 
						string description = trainingFiles[i];
						addFilterDescription( description );
						if (currentId != "" && description.StartsWith(currentId))
							xTrainingFilesList.SelectedIndex = i+1;
					}
					// An empty current id means the camera reports no custom filter, so the
					// factory default entry is selected.
					if (currentId == "")
						xTrainingFilesList.SelectedItem = xTrainingFilesList.Items[0];
				}
				else
				{
					_log.WriteError( "TBELoadPanel: Init: Exception: {0}", ex.Message );
					CyvitixMessageBox.ShowErrorText( ex.Message );
				}
			}, ThreadPriority.BelowNormal);
		}

		/// <summary>
		/// The XML is written to the knowledge folder at once, before the upload starts, so the
		/// local copy is kept even if the upload fails.
		/// </summary>
		public void SaveAndUploadTrainingXml( string xml )
		{
			if (null != _camera  &&  !string.IsNullOrWhiteSpace(xml))
			{
				string description = GetIdAndDescriptionFromTrainingXml(xml);
				string id = SaveAnalyticsFilter(_camera, xml);
				MiscUtils.DoThread( "SaveAndUploadTrainingXml", 60000,
					() =>
					{
						WebServiceWrapper ws = WebServiceWrapper.GetInstance();
						ws.SetAnalyticsFilter(_camera, xml);
					},
					(ex) =>
					{
						if (ex !=  null)
						{
							_log.WriteError( "SaveAndUploadTrainingXml: Exception: {0}", ex.Message );
							EventsHelper.Fire(EventMetadataFilterUploaded, false);
							CyvitixMessageBox.ShowErrorText(UIText.Format("ErrUploadMetadataFilter", ex.Message));
						}
						else
						{
							// An existing entry with the same id is reselected instead of being
							// added a second time; otherwise the new description is appended and
							// selected.
							bool found = false;
							for (int i = 0; i < xTrainingFilesList.Items.Count; i++)
							{
								if (getFileListItemText(i).StartsWith(id))
								{
									xTrainingFilesList.SelectedIndex = i;
									found = true;
									break;
								}
							}
							if (!found)
							{
								addFilterDescription( description );
								xTrainingFilesList.SelectedIndex = xTrainingFilesList.Items.Count-1;
							}
							EventsHelper.Fire(EventMetadataFilterUploaded, true);
							CyvitixMessageBox.Show("UploadMetadataFilterSuccess");
						}
					}, ThreadPriority.BelowNormal);
			}
		}

		/// <summary>
		/// The box shows a placeholder until the fetch ends, then plain text for the factory
		/// default or yellow bold text for a custom filter id. A failed fetch shows an unavailable
		/// text.
		/// </summary>
		public static void GetClassifierUpdated(UICamera camera, TextBox textBox)
		{
			textBox.Text = UIText.Get("RetrievingText") + "...";
			textBox.Foreground = Brushes.White;
			textBox.FontWeight = FontWeights.Normal;
			_log.WriteVerbose( "Started GetClassifierUpdated" );
			string classifier = "";
			MiscUtils.DoThread( "GetClassifierUpdated", 100000,
				() =>
				{
					classifier = GetCurrentAnalyticsFilter(camera);
				},
				(ex) =>
				{
					if (ex == null)
					{
						if (classifier == "")
						{
							classifier = UIText.Get("TBEFactoryDefault");
						}
						else
						{
							textBox.Foreground = Brushes.Yellow;
							textBox.FontWeight = FontWeights.Bold;
						}
						textBox.Text = classifier; 
					}
					else
					{
						_log.WriteError("GetClassifierUpdated: " + ex.Message);
						textBox.Text = UIText.Get("ExportStatusUnavailable");
					}
				}, ThreadPriority.BelowNormal);
		}

		/// <summary>
		/// Fetches the camera's active filter XML and saves it locally as a side effect, returning
		/// its id or "" when there is none or it can't be stored.
		/// </summary>
		public static string GetCurrentAnalyticsFilter(UICamera camera)
		{
			WebServiceWrapper ws = WebServiceWrapper.GetInstance();
			string xml = ws.GetAnalyticsFilter(camera);
			string id = SaveAnalyticsFilter(camera, xml);
			return id;
		}

		/// <summary>
		/// Returns "" for a null camera, blank XML, unreadable content or an id that maps to no
		/// valid path; otherwise it overwrites the file for that id and returns the id.
		/// </summary>
		public static string SaveAnalyticsFilter(UICamera camera, string xml)
		{
			if (camera == null || string.IsNullOrWhiteSpace(xml))
				return "";

			string descriptionText = GetIdAndDescriptionFromTrainingXml(xml);
			if (descriptionText == "")
				return "";

			string xx = descriptionText;
			string id = Util.Rip( ref xx, "|" );

			string fileName = getFilePathById( camera, id );
			if (fileName == "")
				return "";

			Util.StoreAnsiTextFile(fileName, xml);
			return id;
		}

		/// <summary>
		/// The tags are read in a fixed order, Version, Id and then Description, each read taking
		/// the text up to its closing tag. For example
		/// "&lt;Version&gt;1&lt;/Version&gt;&lt;Id&gt;ab:1&lt;/Id&gt;&lt;Description&gt;Cars&lt;/Description&gt;"
		/// gives "ab:1|Cars". Only version "1" is accepted, and any other version gives "".
		/// </summary>
		public static string GetIdAndDescriptionFromTrainingXml(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return "";

			// content starts with version
			Util.Rip(ref text, "<Version>");
			string versionText = Util.Rip( ref text, "</Version>" );
			if (versionText != "1")
			{
				Logger.GetInstance().WriteError("GetIdAndDescriptionFromTrainingXml: Unknown version of analytic filter '{0}'", versionText );
				return "";
			}

			// version of filter is followed by id
			Util.Rip(ref text, "<Id>");
			string idText = Util.Rip( ref text, "</Id>" );

			// id is followed by description
			Util.Rip(ref text, "<Description>");
			string descriptionText = Util.Rip( ref text, "</Description>" );

			return idText + "|" + descriptionText;
		}

		/// <summary>
		/// Read or parse errors are logged and turned into "", so one bad file doesn't stop the
		/// folder scan.
		/// </summary>
		public static string GetIdAndDescriptionFromTrainingFile(string fullFileName)
		{
			string description = "";
			try
			{
				string xml = Util.LoadAnsiTextFile(fullFileName);
				if (!string.IsNullOrWhiteSpace(xml))
				{
					description = GetIdAndDescriptionFromTrainingXml(xml);
				}
			}
			catch (Exception ex)
			{
				Logger.GetInstance().WriteError("GetIdAndDescriptionFromTrainingFile: Exception '{0}'", ex.Message);
				return "";
			}

			return description;
		}

		/// <summary>
		/// Builds teach folder, then camera short id, then "Knowledge", creating each level as
		/// needed. It returns "" if any level can't be created or an exception occurs.
		/// </summary>
		public static string EnsureKnowledgeFolder(UICamera camera)
		{
			try
			{
				string folder = Config.Me.GetTeachFolder();
				if (EnsureFolder( folder ))
				{
					string camFolder = Path.Combine(folder, camera.ID.ToStringShort());
					if (EnsureFolder(camFolder))
					{
						string knowledgeFolder = Path.Combine(camFolder, "Knowledge");
						if ( EnsureFolder(knowledgeFolder))
						{
							return knowledgeFolder;
						}
					}
				}
			}
			catch (Exception ex)
			{
				_log.WriteError("TBELoadPanel: EnsureKnowledgeFolder: Exception: {0}", ex.Message);
			}
			return "";
		}

		public static bool EnsureFolder(string folder)
		{
			if (!Directory.Exists(folder))
			{
				Util.CreateDirectory(folder);
				// Existence is checked again after creating, so success is judged by the folder
				// being there and not by the create call.
				if (!Directory.Exists(folder))
				{
					_log.WriteError("TBELoadPanel: EnsureFolder: failed to create directory {0}", folder);
					return false;
				}
			}
			return true;
		}

		#endregion construction


		#region utilities

		/// <summary>
		/// Stored descriptions may hold the two-character text "\n" and similar escapes, which
		/// become real line breaks and tabs for display. Only the displayed text changes, not the
		/// file.
		/// </summary>
		void addFilterDescription(string description)
		{
			description = description.Replace("\\r", "\r");
			description = description.Replace("\\n", "\n");
			description = description.Replace("\\t", "\t");

			TextBlock item = new TextBlock();
			item.Text = description;
			item.TextWrapping = TextWrapping.Wrap;
			// The width is set from the list's width so that long descriptions wrap inside it
			// instead of widening the item.
			item.Width = xTrainingFilesList.Width - 4;
			item.Margin = new Thickness(-2, 0, 0, 0);
			item.Padding = new Thickness(3, 0, 0, 4);

			xTrainingFilesList.Items.Add(item);
		}

		string getFileListItemText(int index)
		{
			TextBlock item = xTrainingFilesList.Items[index] as TextBlock;
			if (item == null)
			{
				_log.WriteError("getFileListItemText: item {0} is not a TextBlock"); 
				return null;
			}
			return item.Text;
		}

		static string getFilePathById(UICamera camera, string id)
		{
			string knowledgeFolder = EnsureKnowledgeFolder(camera);
			if (knowledgeFolder == "")
				return "";

			// Maps an id to "<knowledge folder>\<id with ':' as '_'>.xml".
			string baseName = id.Replace( ":", "_" );
			string fileName = Path.Combine(knowledgeFolder, baseName + ".xml");
			string folderPrefix = Path.GetFullPath(knowledgeFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// The resolved path must stay inside the knowledge folder; an id such as "..\x"
			// resolves outside it and gives "". The trailing separator on the prefix stops a
			// sibling folder that starts with the same name from matching.
			if (!Path.GetFullPath(fileName).StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
			{
				_log.WriteError("TBELoadPanel: getFilePathById: id '{0}' does not map to a file in {1}", id, knowledgeFolder);
				return "";
			}
			return fileName;
		}

		#endregion utilities


		#region events

		private void on_xLoadTraining_Click(object sender, RoutedEventArgs e)
		{
			if (xTrainingFilesList.SelectedIndex < 0)
			{
				CyvitixMessageBox.ShowWarningText(null, UIText.Get("NothingSelected") + "  " + UIText.Get("SelectTrainingFileToUpload") );
				return;
			}
			string item = getFileListItemText(xTrainingFilesList.SelectedIndex);

			if (item != null  &&  null != _camera)
			{
				InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", null);
				MiscUtils.DoThread("LoadTrainingFile", 60000,
					() =>
					{
						WebServiceWrapper ws = WebServiceWrapper.GetInstance();
						// The list item is compared with the factory default text, which chooses
						// between restoring the camera's built-in filter and uploading the stored
						// file for the id before '|'.
						if (item == UIText.Get("TBEFactoryDefault"))
						{
							ws.RestoreFactoryAnalyticsFilter(_camera);
						}
						else
						{
							string id = Util.Rip( ref item, "|" );
							string fileName = getFilePathById(_camera, id);
							string xml = Util.LoadAnsiTextFile(fileName);
							ws.SetAnalyticsFilter(_camera, xml);
						}
					},
					(ex) =>
					{
						InfoMessageWindow.CloseMessage();
						if (ex != null)
						{
							_log.WriteError("LoadTrainingFile: Exception {0}", ex.Message);
							CyvitixMessageBox.ShowErrorText(ex.Message);
						}
						else
						{
							CyvitixMessageBox.Show("UploadMetadataFilterSuccess");
						}
					}, ThreadPriority.BelowNormal);
			}

		}

		private void on_xDeleteTraining_Click(object sender, RoutedEventArgs e)
		{
			if (xTrainingFilesList.SelectedIndex < 0)
			{
				CyvitixMessageBox.ShowWarningText(null, UIText.Get("NothingSelected")+"  "+UIText.Get("SelectTrainingFileToDelete") );
				return;
			}
			string item = getFileListItemText(xTrainingFilesList.SelectedIndex);

			if (item != null && null != _camera)
			{
				// The factory default entry has no file, so it can't be deleted.
				if (item == UIText.Get("TBEFactoryDefault"))
				{
					CyvitixMessageBox.ShowWarningText(null, UIText.Get("CannotDeleteFactoryDefault"));
					return;
				}
				string id = Util.Rip(ref item, "|");

				string fileName = getFilePathById(_camera, id);
				// Deletion happens only if the file exists and the user answers Yes; in every
				// other case the list is left unchanged.
				if (File.Exists(fileName))
				{
					string question = UIText.Format("TrainingFileWillBeDeleted", id)+"\n"+UIText.Get("AreYouSure");
					MessageBoxResult answer = CyvitixMessageBox.ShowWarningQuestionText(null, question);
					if (answer != MessageBoxResult.Yes)
						return;

					File.Delete(fileName);
					xTrainingFilesList.Items.Remove(xTrainingFilesList.SelectedItem);
				}
			}
		}

		private void on_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Both buttons are enabled first and then disabled as the case requires, so the button
			// state always matches the current selection.
			Misc.Enable(xLoadTraining,   true);
			Misc.Enable(xDeleteTraining, true);
			if (xTrainingFilesList.SelectedItem == null)
			{
				Misc.Enable(xLoadTraining, false);
				Misc.Enable(xDeleteTraining, false);
				return;
			}
			if (getFileListItemText(xTrainingFilesList.SelectedIndex) == UIText.Get("TBEFactoryDefault"))
			{
				Misc.Enable(xDeleteTraining, false);
			}

			// deselect all
			foreach (TextBlock item in xTrainingFilesList.Items)
			{
				if (item != null)
				{
					item.Background = new SolidColorBrush(Colors.Transparent);
					item.Foreground = new SolidColorBrush(Colors.Black);
				}
			}
			TextBlock block = xTrainingFilesList.SelectedItem as TextBlock;
			if (null != block)
			{
				block.Background = MiscUtils.OurHighlightBrush;
				block.Foreground = new SolidColorBrush(Colors.White);
			}
		}

		#endregion events
	}
}
