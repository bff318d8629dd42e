/*
 * Holds a user name and password pair. Pairs are compared with the name case-insensitive and the
 * password exact, and the pair reports whether both parts are non-blank.
 */
using System;

namespace TelviTec.FusionView.UILogic
{
    public class UserCredentials
    {
        public string Name;			// user name
        public string Password;		// user password

        //----------------------------------------------------------------------------
        public UserCredentials()
        {
            // Leaves both fields as empty strings rather than null, so IsValid can trim them.
            Clear();
        }

        //----------------------------------------------------------------------------
        public UserCredentials(string name, string password)
        {
            Name = name;
            Password = password;
        }

        //----------------------------------------------------------------------------
        public UserCredentials(UserCredentials credentials)
        {
            // Copies both strings from the given object; a null argument throws
            // NullReferenceException.
            Name = credentials.Name;
            Password = credentials.Password;
        }

        //----------------------------------------------------------------------------
 
        public void Clear()
        {
            Name = "";
            Password = "";
        }

        //----------------------------------------------------------------------------
        // Description: Credentials are valid when neither the name nor the password
        // is blank
        //----------------------------------------------------------------------------
        public bool IsValid
        {
            get
            {
                // Blank means empty or whitespace only; e.g. a name of three spaces makes the
                // credentials invalid.
                if (Name.Trim() == "" || Password.Trim() == "")
                    return false;

                return true;
            }
        }

        //----------------------------------------------------------------------------
        public static bool operator ==(UserCredentials a, UserCredentials b)
        {
            // Casting to object makes these null tests compare references instead of calling this
            // operator again, which would recurse.
            if ((object)a == null)
            {
                if ((object)b == null)
                    return true; // both are null
                else
                    return false; // a is null but b is not
            }
            else if ((object)b == null)
            {
                return false;     // a is not null but b is
            }
            else
            {
                // string.Compare with ignoreCase true, so Admin and admin match; the password uses
                // ordinal ==, which is case-sensitive.
                if (string.Compare(a.Name, b.Name, true) != 0)
                    return false;

                return (a.Password == b.Password);
            }
        }

        //----------------------------------------------------------------------------
        public static bool operator !=(UserCredentials a, UserCredentials b)
        {
            return !(a == b);
        }

        //----------------------------------------------------------------------------
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is UserCredentials))
                return false;

            UserCredentials credentialsObj = (obj as UserCredentials);

            // The same instance is equal at once; otherwise the same name and password rules as
            // the == operator apply.
            if (Object.ReferenceEquals(this, credentialsObj))
                return true;

            if (string.Compare(Name, credentialsObj.Name, true) != 0)
                return false;

            return (Password == credentialsObj.Password);
        }

        //----------------------------------------------------------------------------
        public override int GetHashCode()
        {
            string id = Name + "|" + Password;
            return id.GetHashCode();
        }
    }
}
