/*
 * Mutable record for a cloud user account holding display name, email, password, its confirmation
 * and role. All strings start empty except Role, which defaults to "operator".
 */
using System.ComponentModel;

namespace TelviTec.FusionView.UILogic
{
    public class CloudUser
    {
        public CloudUser()
        {
        }

        public string DisplayName { get { return _displayName; } set { _displayName = value; } }
        public string Email { get { return _email; } set { _email = value; } }
        public string Password { get { return _password; } set { _password = value; } }
        /// <summary>
        /// Stored separately from Password; nothing here compares the two.
        /// </summary>
        public string ConfirmPassword { get { return _confirmPassword; } set { _confirmPassword = value; } }
        public string Role { get { return _role; } set { _role = value; } }

        private string _displayName = "";
        private string _email = "";
        private string _password = "";
        private string _confirmPassword = "";
        private string _role = "operator";
    }
}
