/*
 * Wraps a server user record and its data payload for the UI, exposing the record's fields as
 * properties whose string getters turn null into an empty string. The role name and rights are not
 * stored on the user; they are looked up in a static user group collection shared by every
 * instance, keyed by the user's group ID, role name and camera ID. Passwords may be held as clear
 * text or already hashed, so comparisons and key strings hash clear text with
 * MiscUtils.ComputeMD5Password, using the name, before using it. Two users are equal by
 * case-insensitive name and camera ID, and IsIdentical adds password, details, role and rights.
 */
using System;
using System.Linq;
using System.Text;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class UICameraUser
    {
        private Logger _log = Logger.GetInstance();

        private ServerUser _rawUser = null;
        /// <summary>
        /// Shared by all instances, so the Rights setter changes the group entry for this role and
        /// camera, not anything in this user's own record.
        /// </summary>
        private static UIUserGroupCollection _allUserGroups = UIUserGroupCollection.GetInstance();

        /// <summary>
        /// Creates the data payload up front so the setters and Clone can write fields without a
        /// null check.
        /// </summary>
        public UICameraUser()
        {
            _rawUser = new ServerUser();
            _rawUser.data = new ServerUserData();
        }

        /// <summary>
        /// The record is kept by reference, and the string getters assume its data payload is set.
        /// </summary>
        public UICameraUser(ServerUser rawUser)
        {
            _rawUser = rawUser;
        }

        /// <summary>
        /// Builds a fresh record instead of sharing this one. ID and the password fields are
        /// written through RawUser because those properties have no setters. Rights are not copied:
        /// copying groupId and cameraId lets the clone resolve the same role and rights from the
        /// shared collection.
        /// </summary>
        public UICameraUser Clone()
        {
            var newUser = new UICameraUser();
            newUser.RawUser.id = ID;
            newUser.RawUser.cameraId = _rawUser.cameraId;
            newUser.RawUser.groupId = _rawUser.groupId;
            newUser.Name = Name;
            newUser.FullName = FullName;
            newUser.RawUser.data.password = Password;
            newUser.RawUser.data.clearTextPassword = IsClearTextPassword;
            newUser.Description = Description;
            newUser.EmailAddress = EmailAddress;
            return newUser;
        }
        
        #region Public Properties

        public ServerUser RawUser
        {
            get { return _rawUser; }
            set { _rawUser = value; }
        }

        public string Name
        {
            get { return _rawUser.data.name == null ? "" : _rawUser.data.name; }
            set { _rawUser.data.name = value; }
        }

        public ServerViqID ID
        {
            get { return _rawUser.id; }
        }

        public ServerViqID CameraID
        {
            get { return _rawUser.cameraId; }
            set { _rawUser.cameraId = value; }
        }

        public string FullName
        {
            get { return _rawUser.data.fullName == null ? "" : _rawUser.data.fullName; }
            set { _rawUser.data.fullName = value; }
        }

        public string Password
        {
            get { return _rawUser.data.password; }
        }

        public bool IsClearTextPassword
        {
            get { return _rawUser.data.clearTextPassword; }
        }

        public string EmailAddress
        {
            get { return _rawUser.data.emailAddress == null ? "" : _rawUser.data.emailAddress; }
            set { _rawUser.data.emailAddress = value; }
        }

        public string Description
        {
            get { return _rawUser.data.description == null ? "" : _rawUser.data.description; }
            set { _rawUser.data.description = value; }
        }

        /// <summary>
        /// Returns "" when there is no group ID or the shared collection has no group for it.
        /// </summary>
        public string RoleName
        {
            get
            {
                if (RawUser != null && RawUser.groupId != null)
                {
                    ServerUserGroup roleGroup = _allUserGroups.FindRawGroup(RawUser.groupId);
                    if (roleGroup != null)
                    {
                        return roleGroup.data.name;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// With no role, "" is passed as the role name to the shared collection.
        /// </summary>
        public long Rights
        {
            get
            {
                return _allUserGroups.GetUserRights(RoleName, CameraID);
            }
            set
            {
                _allUserGroups.UpdateRawGroup(RoleName, CameraID, value);
            }
        }

        public bool IsAdministrator
        {
            // True when the Administration bit is set in the rights mask.
            get { return ((Rights & UserGroupRights.Administration) != 0); }
        }

        public bool IsSelectable
        {
            get 
            {
                // Case-insensitive substring test, so a name such as "Svc$CloudView1" is not
                // selectable.
                bool result = !Name.ToLower().Contains("$cloudview");
                return result;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the clear-text flag together with the value so the two never disagree about the
        /// password's form.
        /// </summary>
        public void UpdatePassword(string newPassword, bool clearText)
        {
            if (_rawUser != null)
            {
                _rawUser.data.clearTextPassword = clearText;
                _rawUser.data.password = newPassword;
            }
        }

        /// <summary>
        /// Brings both sides to hashed form before comparing. For example, a user holding clear
        /// text is hashed with its own Name, so it matches another user whose stored password is
        /// already that hash.
        /// </summary>
        public bool IsPasswordEqual(UICameraUser otherUser)
        {
            string hashedPassword;

            if (IsClearTextPassword)
            {
                hashedPassword = MiscUtils.ComputeMD5Password(Name, Password);
            }
            else
            {
                hashedPassword = Password;
            }

            string otherHashedPassword;

            if (otherUser.IsClearTextPassword)
            {
                otherHashedPassword = MiscUtils.ComputeMD5Password(otherUser.Name, otherUser.Password);
            }
            else
            {
                otherHashedPassword = otherUser.Password;
            }

            return hashedPassword == otherHashedPassword;
        }

        public override bool Equals(object user)
        {
            if (user == null)
            {
                return false;
            }

            if (ReferenceEquals(this, user))
            {
                return true;
            }

            if (GetType() != user.GetType())
            {
                return false;
            }

            UICameraUser other = (UICameraUser)user;

            // make sure names and cameraId are equal
            if (Name.ToLower() != other.Name.ToLower())
                return false;

            if (CameraID != other.CameraID)
                return false;

            return true;
        }

        /// <summary>
        /// Uses only Name, one of the two fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Runs the cheaper name and camera check first. EmailAddress is compared case-sensitively,
        /// unlike the other text fields.
        /// </summary>
        public bool IsIdentical(UICameraUser otherUser)
        {
            if (!this.Equals(otherUser))
                return false;

            if (!IsPasswordEqual(otherUser))
                return false;

            if (this.FullName.ToLower() != otherUser.FullName.ToLower() ||
                this.EmailAddress != otherUser.EmailAddress ||
                this.Description.ToLower() != otherUser.Description.ToLower() ||
                this.RoleName.ToLower() != otherUser.RoleName.ToLower() ||
                this.Rights != otherUser.Rights)
                return false;

            return true;
        }

        /// <summary>
        /// Yields name|role|password hash|rights, with name and role lowercased and clear text
        /// hashed as in IsPasswordEqual.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Name.ToLower() + "|");
            sb.Append(RoleName.ToLower() + "|");
            
            if (IsClearTextPassword)
            {
                sb.Append(MiscUtils.ComputeMD5Password(Name, Password));
            }
            else
            {
                sb.Append(Password);
            }
            sb.Append("|");
            sb.Append(Rights.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Like ToString but only the lowercased name and the hashed password.
        /// </summary>
        public string ToShortString()
        {
            StringBuilder sb = new StringBuilder(Name.ToLower() + "|");
            
            if (IsClearTextPassword)
            {
                sb.Append(MiscUtils.ComputeMD5Password(Name, Password));
            }
            else
            {
                sb.Append(Password);
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// Extends ToString with the lowercased full name and description, joined by the same
        /// separator.
        /// </summary>
        public string ToFullString()
        {
            StringBuilder sb = new StringBuilder(ToString() + "|");
            sb.Append(FullName.ToLower() + "|");
            sb.Append(Description.ToLower());

            return sb.ToString();
        }

        /// <summary>
        /// Tab-indented lines ending in CRLF. The group ID shows blank when it is null, and Role,
        /// Rights and Is admin are resolved through the shared group collection.
        /// </summary>
        public string DumpToString()
        {
            StringBuilder sb = new StringBuilder("\tName : " + Name);
            sb.Append("\r\n");
            sb.Append("\tCamera ID : " + CameraID.ToStringShort());
            sb.Append("\r\n");
            sb.Append("\tID : " + ID.ToStringWithVersion());
            sb.Append("\r\n");
            sb.Append("\tGroup ID : " + (RawUser.groupId != null ? RawUser.groupId.ToStringWithVersion() : ""));
            sb.Append("\r\n");
            sb.Append("\tRole : " + RoleName);
            sb.Append("\r\n");
            sb.Append("\tRights : " + Rights);
            sb.Append("\r\n");
            sb.Append("\tIs admin : " + IsAdministrator);
            sb.Append("\r\n");

            return sb.ToString();
        }
        #endregion
    }
}
