/*
 * Shows a panel of appearance thumbnails, one per target id, built as AppearanceBitmapStorage
 * announces bitmaps, and lets the user pick one and add it as a target object to the shared
 * SearchManager search. Each bitmap-created event either adds a new tile or refreshes the image of
 * an existing one, and the keys of _appearanceDictionary record which target ids already have a
 * tile. Selecting a tile clears the other selections and enables the add button. Closing a tile
 * removes it from both the panel and the dictionary. While a search runs, the whole layout is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{

    public partial class Appearance
    {
        #region data
        /// <summary>
        /// Shared search manager instance; the constructor subscribes to its events and
        /// AddButton_Click sends the chosen target to it.
        /// </summary>
        private SearchManager _searchMgr = SearchManager.GetInstance();
        /// <summary>
        /// Used as a set of target ids that already have a tile: values are always stored as null
        /// and only the keys are looked up.
        /// </summary>
        private Dictionary<string, object> _appearanceDictionary = new Dictionary<string, object>();
        /// <summary>
        /// Tile last chosen by the user, or null; it is assigned through SelectedAppearance so that
        /// the add button state follows it.
        /// </summary>
        private ImageControl _selectedAppearance;
        /// <summary>
        /// Fixed display width for every thumbnail; each height is scaled from this width.
        /// </summary>
        private const double _appearanceWidth = 160;
        #endregion data

        #region ctor
        public Appearance()
        {
            InitializeComponent();
            AppearanceBitmapStorage.EventAppearanceBitmapCreated += new GenericEventHandler<string>(AppearanceBitmapStorage_EventAppearanceBitmapCreated);
            _searchMgr.EventCriterionRemoved += new GenericEventHandler<SearchCriteria>(SearchMgr_EventCriterionRemoved);
            _searchMgr.EventSearchInProgressStatus += new GenericEventHandler<bool>(on_EventSearchInProgressStatus);            
        }
        #endregion ctor

        #region Properties

        /// <summary>
        /// Children of the AppearanceImages panel; the handlers treat each child as an ImageControl
        /// whose Tag holds its target id.
        /// </summary>
        private UIElementCollection Appearances
        {
            get
            {
                return AppearanceImages.Children;
            }
        }
        private ImageControl SelectedAppearance
        {
            set
            {
                _selectedAppearance = value;
                AddButton.IsEnabled = _selectedAppearance != null;
            }
        }

        #endregion Properties

        #region Event handling
        /// <summary>
        /// A known target id refreshes the bitmap of its matching tile; a new target id gets a new
        /// tile appended to the panel.
        /// </summary>
        private void AppearanceBitmapStorage_EventAppearanceBitmapCreated(string targetId)
        {
            BitmapSource bmpSource = null;
            if (_appearanceDictionary.ContainsKey(targetId) == true)
            {
                foreach (ImageControl imgCtrl in Appearances)
                {
                    if (imgCtrl.Tag != null && imgCtrl.Tag as string == targetId)
                    {
                        bmpSource = AppearanceBitmapStorage.GetAppearanceBitmap(targetId);
                        if (bmpSource != null)
                        {
                            imgCtrl.Image.Source = bmpSource;
                            imgCtrl.Image.Width = _appearanceWidth;
                            // Keeps the aspect ratio: a 320 by 240 bitmap gives 240 / 320 * 160 =
                            // 120 as the height.
                            imgCtrl.Image.Height = bmpSource.Height / bmpSource.Width * _appearanceWidth;
                        }
                    }
                }                
            }
            else
            {
                // The id is recorded first so that a repeat event for it takes the refresh branch
                // instead of adding a second tile.
                _appearanceDictionary.Add(targetId, null);

                ImageControl appearanceImg = new ImageControl();
                appearanceImg.Tag = targetId;
                bmpSource = AppearanceBitmapStorage.GetAppearanceBitmap(targetId);                
                appearanceImg.Image.Source = bmpSource;
                appearanceImg.Image.Width = _appearanceWidth;
                appearanceImg.Image.Height = bmpSource.Height / bmpSource.Width * _appearanceWidth;
                // Selection, the close button and double-click are wired so that the tile itself
                // drives selecting, removing and adding.
                appearanceImg.Selected += new EventHandler<EventArgs>(appearanceImg_Selected);
                appearanceImg.IsCloseButtonShown = true;
                appearanceImg.Closed += new EventHandler<EventArgs>(appearanceImg_Closed);
                appearanceImg.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(on_appearanceImg_MouseDoubleClick);
                Appearances.Add(appearanceImg);
            }
        }

        /// <summary>
        /// Reuses the add button logic on the current selection; with nothing selected it does
        /// nothing.
        /// </summary>
        void on_appearanceImg_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AddButton_Click(null, null);
        }

        private void appearanceImg_Selected(object sender, EventArgs e)
        {
            ImageControl imgCtrl = sender as ImageControl;
            if (imgCtrl != null)
            {
                SelectedAppearance = imgCtrl;
            }

            // Keeps a single selection: every other tile is cleared, while the sender keeps its
            // state.
            foreach(object obj in Appearances)
            {
                if (obj is ImageControl && obj != sender)
                {
                    (obj as ImageControl).IsSelected = false;
                }
            }
        }
        private void appearanceImg_Closed(object sender, EventArgs e)
        {
            ImageControl imgCtrl = sender as ImageControl;
            if (imgCtrl != null)
            {
                // Clearing the selection first disables the add button, so it cannot act on a
                // removed tile.
                if (imgCtrl == _selectedAppearance)
                {
                    SelectedAppearance = null;
                }
                Appearances.Remove(imgCtrl);
                // Dropping the id lets a later bitmap event for the same target create a fresh
                // tile.
                _appearanceDictionary.Remove(imgCtrl.Tag as string);
            }
        }
        
        private void SearchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedAppearance == null)
            {
                return;
            }

            // The tile's Tag string is parsed back into a target id; if parsing yields null,
            // nothing is added to the search.
            ServerSearchAppearanceTargetID ssa = ServerSearchAppearanceTargetID.CreateFromString(_selectedAppearance.Tag as string);
            if (ssa != null)
            {
                _searchMgr.AddTargetObject(ssa);
            }
        }

        private void on_EventSearchInProgressStatus(bool inProgress)
        {
            // Input is disabled while a search runs and enabled again once the status reports
            // false.
            Misc.Enable(LayoutRoot, !inProgress);
        }
        #endregion Event handling
    }
}
