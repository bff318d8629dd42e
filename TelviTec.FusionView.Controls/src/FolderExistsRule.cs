//*****************************************************************************
// file:      FolderExistsRule.cs
//
// synopsis:  Validator assigned to the destination folder textbox. Assigned in
//            the archive dialog. This validator is the first rule used in validating
//            the destination text box.
//
//            To make this validation pop up quickly, set the delay to 0 and assigning
//            a style to the appropriate window's textbox resource.
//*****************************************************************************
using System.IO;
using System.Globalization;
using System.Windows.Controls;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Accepts an existing directory or a drive root; empty or non-string input is rejected with a
    /// prompt to enter or browse.
    /// </summary>
    public class FolderExistsRule : ValidationRule
    {
        public FolderExistsRule()
        { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text_to_test = value as string;
            if (string.IsNullOrEmpty(text_to_test))
            {
                return new ValidationResult(false, "Enter path or browse to select folder");
            }

            // See if this folder exists
            if (Directory.Exists(text_to_test))
            {
                return new ValidationResult(true, null);
            }

            // See if this is one of the drives
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.RootDirectory.FullName.Equals(text_to_test, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Folder does not exist");
        }
    }  // class
}; // namespace
