using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraNetworkSettings : SettingsControl
    {
        public CameraNetworkSettings()
        {
            // Must run first: the named sub-page fields are only assigned by InitializeComponent,
            // so adding them to _subPages before it would add nulls.
            InitializeComponent();

            // Set the page name
            _pageName = TelviTec.FusionView.Resources.UIText.Get( "NetworkPage" );

            // Initialize _subPages
            _subPages.Add( xBasicSettings );
            _subPages.Add( xAdvancedSettings );
        }

        #region SettingsControl overrides

        // Interface framework will keep all settings controls up to date
        public override CameraSettingsManager SettingsManager
        {
            set 
            {
                // Subpages don't get set automatically like other subclasses
                base.SettingsManager = value;
                // Both sub-pages get the same manager as this page, so their reads and writes go
                // through one settings source.
                xBasicSettings.SettingsManager = value;
                xAdvancedSettings.SettingsManager = value;
            }
        }

        // This method is called when the individual CameraSettingsController instances are created.
        public override void Init()
        {
            // Call this after the Settings Manager is set
            xBasicSettings.Init();
            xAdvancedSettings.Init();
        }

        // This method is called before the individual CameraSettingsController instances are destroyed.
        public override void Finish()
        {
            xBasicSettings.Finish();
            xAdvancedSettings.Finish();
        }

        // This method is called when new Settings should be displayed.
        // The control should get all settings via SettingsManager.Get, and reset the UI.
        // It's a good idea to only make changes to the UI if the value of the control is different
        // from the value of the corresponding setting.
        public override void RefreshUI()
        {
            xBasicSettings.RefreshUI();
            xAdvancedSettings.RefreshUI();
        }

        // This method is called when the user attempts to apply changes that were made
        // using the UI.
        // If all pertinent settings are valid, ValidateChanges should return "".
        // It should return a message in the case of invalid settings.
        public override string ValidateChanges()
        {
            // Call Subpage.ValidateChanges
            string invalid = xBasicSettings.ValidateChanges();
            // Basic input is checked first. When it fails, the advanced sub-page is not validated
            // at all and only the basic message is returned. Checking BasicsToggle brings the
            // failing sub-page forward.
            if ( invalid != "" )
            {
                BasicsToggle.IsChecked = true;
                return invalid;
            }
            invalid = xAdvancedSettings.ValidateChanges();
            if ( invalid != "" )
            {
                // Reached only when all basic input is valid.
                OtherToggle.IsChecked = true;
                return invalid;
            }

            // Valid!
            return "";
        }

        // This method is called when the ApplyChanges button is pressed in the parent page.
        // The Control can get all settings from the UI and set them via SettingsManager.Set.
        public override void ApplyChanges()
        {
            // Call Subpage.ApplyChanges
            xBasicSettings.ApplyChanges();
            // No validation happens here. Basic settings are written before advanced ones.
            xAdvancedSettings.ApplyChanges();
        }

        public override void ShowPage( SettingsControl page )
        {
            // A page that is neither sub-page leaves both toggles unchanged.
            if ( page == xBasicSettings )
                BasicsToggle.IsChecked = true;
            else if ( page == xAdvancedSettings )
                OtherToggle.IsChecked = true;
        } 
        #endregion
    }
}
