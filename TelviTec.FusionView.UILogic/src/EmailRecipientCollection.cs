/*
 * Wraps server-side email recipient records for the UI and keeps a list of them with lookups by
 * address and by full name. UIEmailRecipient holds its own ServerRecipient copy and exposes its
 * fields and notification flag bits as properties. ConvertToRaw hands that same instance back.
 * EmailRecipientCollection keeps an observable list for binding plus a dictionary keyed by
 * lowercased "Name<Address>" text. Add, Remove and Clear update both together, so membership
 * should change only through them and not through the Recipients list; address matching throughout
 * ignores case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UILogic
{

    // -----------------------------------------------------------------------

    public class UIEmailRecipient
    {

        // ------------------------------------------------
        // Constructors

        public UIEmailRecipient()
        {
            // Creates the nested data object too, since every property below dereferences
            // _rawRecipient.data.
            _rawRecipient = new ServerRecipient();
            _rawRecipient.data = new ServerRecipientData();
        }

        public UIEmailRecipient(ServerRecipient rawRecipient)
        {
            ConvertFromRaw(rawRecipient);
        }

        // ------------------------------------------------
        // Convert to and from Raw
        public void ConvertFromRaw(ServerRecipient rawRecipient)
        {
            // Builds fresh objects and copies the fields one by one, so later edits through this
            // wrapper do not touch the ServerRecipient passed in; rawRecipient and its data must
            // be non-null.
            _rawRecipient = new ServerRecipient();
            _rawRecipient.data = new ServerRecipientData();

            _rawRecipient.id = rawRecipient.id;
            _rawRecipient.cameraId = rawRecipient.cameraId;

            _rawRecipient.data.name = rawRecipient.data.name;
            _rawRecipient.data.address = rawRecipient.data.address;
            _rawRecipient.data.addressType = rawRecipient.data.addressType;
            _rawRecipient.data.description = rawRecipient.data.description;
            _rawRecipient.data.preferredFormat = rawRecipient.data.preferredFormat;
            _rawRecipient.data.notificationMask = rawRecipient.data.notificationMask;
        }

        // ------------------------------------------------

        public string Name
        {
            get { return _rawRecipient.data.name; }
            set { _rawRecipient.data.name = value; }
        }

        public string Address
        {
            get { return _rawRecipient.data.address; }
            set { _rawRecipient.data.address = value; }
        }

        public string FullName
        {
            get { return String.Format("{0}<{1}>", Name, Address); }
        }

        public int AddressType
        {
            get { return _rawRecipient.data.addressType; }
            set { _rawRecipient.data.addressType = value; }
        }

        public string Description
        {
            get { return _rawRecipient.data.description; }
            set { _rawRecipient.data.description = value; }
        }

        public int PreferredFormat
        {
            get { return _rawRecipient.data.preferredFormat; }            
            set { _rawRecipient.data.preferredFormat = value; }
        }

        public ServerRecipient ConvertToRaw()
        {
            // Returns the wrapped instance itself, so setters called afterwards still change what
            // the caller received.
            return _rawRecipient;
        }
  
        // ------------------------------------------------
        // Flags

        public bool SendSystemAlarms
        {
            // Each flag is one bit in notificationMask; the setter ORs the bit in or clears it
            // with AND NOT, leaving the other bits unchanged.
            get { return ((_rawRecipient.data.notificationMask & (int)NotificationMask.SystemAlarms) != 0); }
            set
            {
                if (value)
                {
                    _rawRecipient.data.notificationMask = _rawRecipient.data.notificationMask | (int)NotificationMask.SystemAlarms;
                }
                else
                {
                    _rawRecipient.data.notificationMask = _rawRecipient.data.notificationMask & ~(int)NotificationMask.SystemAlarms;
                }
            }
        }

        public bool SendRuleViolations
        {
            get { return ((_rawRecipient.data.notificationMask & (int)NotificationMask.RuleViolations) != 0); }
            set
            {
                if (value)
                {
                    _rawRecipient.data.notificationMask = _rawRecipient.data.notificationMask | (int)NotificationMask.RuleViolations;
                }
                else
                {
                    _rawRecipient.data.notificationMask = _rawRecipient.data.notificationMask & ~(int)NotificationMask.RuleViolations;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Only exact empty strings count; a null Name or Address makes this false.
                if ((Name == "") && (Address == ""))
                {
                    return true;
                }

                return false;
            }
    }

        // ------------------------------------------------
        // ID access 

        public ServerViqID getID()
        {
            return _rawRecipient.id;
        }

        public void setID(ServerViqID id)
        {
            _rawRecipient.id = id;
        }

        // ------------------------------------------------
        // Equivalence Operators

        public static bool operator ==(UIEmailRecipient a, UIEmailRecipient b)
        {
            // First ensure null references are handled
            if (ReferenceEquals(a, null))
            {
                if (ReferenceEquals(b, null))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (ReferenceEquals(b, null))
            {
                return false;
            } 

            return (a.Address.ToLower() == b.Address.ToLower());
        }

        public static bool operator !=(UIEmailRecipient a, UIEmailRecipient b)
        {
            return !(a == b);
        }

        public override bool Equals(System.Object obj)
        {
            UIEmailRecipient recipient = obj as UIEmailRecipient;

            if (recipient == null)
            {
                return false;
            }

            if (ReferenceEquals(this, recipient)) 
            {
                return true;
            }

            if (GetType() != recipient.GetType()) 
            {
                return false;
            }

            // Equals is stricter than ==: the ids must also not differ under ServerViqID's !=
            // before the address comparison is applied.
            if (getID() != recipient.getID())
            {
                return false;
            }

            return (this == recipient);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // we can not use "==" operator here because it compares only the email address,
        // not the name and the other settings.
        public bool HasSameData(UIEmailRecipient r)
        {
            // Compares name and address together case-insensitively, then address type and both
            // notification flags; Description and PreferredFormat are not checked.
            if (this.FullName.ToLower() != r.FullName.ToLower())
            {
                return false;
            }

            if (this.AddressType != r.AddressType ||
                this.SendSystemAlarms != r.SendSystemAlarms ||
                this.SendRuleViolations != r.SendRuleViolations)
            {
                return false;
            }

            return true;
        }

        // ------------------------------------------------

        private ServerRecipient _rawRecipient;

    } // class UIEmailRecipient


    /// <summary>
    /// Recipient list without duplicate addresses, with a second index by lowercased full name for
    /// Find.
    /// </summary>
    public class EmailRecipientCollection
    {
        public EmailRecipientCollection()
        {
        }

        public ObservableCollection<UIEmailRecipient> Recipients
        {
            get { return _recipients; }
        }

        /// <summary>
        /// Builds a new list on each get, in list order, holding lowercased full names.
        /// </summary>
        public List<string> FullNames
        {
            get
            {
                List<string> result = new List<string>();

                foreach (UIEmailRecipient r in _recipients)
                {
                    result.Add(r.FullName.ToLower());
                }

                return result;
            }
        }

        // ------------------------------------------------
        // Standard list handling

        public void Add(UIEmailRecipient recipient)
        {
            // Defaults to replacing an existing entry when the new name is longer.
            Add(recipient, true);
        }

        public void Add(UIEmailRecipient recipient, bool preferLongestName)
        {
            UIEmailRecipient r = FindByAddress(recipient.Address);
            if (r != null)
            {
                if (preferLongestName == false)
                    return; // Already exists

                if (r.Name.Length >= recipient.Name.Length)
                    return; // Existing has preferred name

                // We must remove the current one before adding the replacement.
                _recipients.Remove(r);
                // Removing the old key keeps the dictionary in step with the list; the key is
                // built from the old entry's full name.
                _nameToRecipientMap.Remove(r.FullName.ToLower());
            }
            
            _recipients.Add(recipient);
            // Indexer assignment overwrites rather than throws on a key clash, e.g. two recipients
            // with an empty Address and the same name, which FindByAddress never matches.
            _nameToRecipientMap[recipient.FullName.ToLower()] = recipient;       
        }

        public void Merge(List<UIEmailRecipient> recipients, bool preferLongestName)
        {
            if (recipients != null)
            {
                foreach (UIEmailRecipient r in recipients)
                {
                    // A null list is ignored; each item goes through Add, so the same duplicate
                    // rules apply.
                    Add(r, preferLongestName);
                }
            }
        }

        public void Merge(EmailRecipientCollection recipientCollection)
        {
            if (recipientCollection != null)
            {
                foreach (UIEmailRecipient r in recipientCollection.Recipients)
                {
                    // Always keeps existing entries on address clashes; the recipient objects are
                    // shared with the source collection, not copied.
                    Add(r, false);
                }
            }
        }

        public void Remove(UIEmailRecipient recipient)
        {
            // List removal uses the overridden Equals, so it removes the first entry with a
            // matching id and address, not necessarily this instance.
            _recipients.Remove(recipient);

            // Have to locate recipient in search dictionary
            // This is slow but is only for setup...
            foreach (string fullName in _nameToRecipientMap.Keys)
            {
                // Uses the overloaded ==, so the first entry whose address matches ignoring case
                // is removed; the break stops enumerating the keys right after the dictionary is
                // modified.
                if (_nameToRecipientMap[fullName] == recipient)
                {
                    _nameToRecipientMap.Remove(fullName);
                    break;
                }
            }
        }

        public void Clear()
        {
            _recipients.Clear();
            _nameToRecipientMap.Clear();
        }

        public UIEmailRecipient Find(string fullName)
        {
            if (fullName == null)
                return null;

            string lowerCaseFullName = fullName.ToLower();

            if (_nameToRecipientMap.ContainsKey(lowerCaseFullName))
            {
                return _nameToRecipientMap[lowerCaseFullName];
            }

            return null;
        }


        public UIEmailRecipient FindByAddress(string address)
        {
            // Null and empty addresses never match, so recipients with no address are never
            // treated as duplicates by Add.
            if ((address == null) || (address == "")) return null;

            foreach (UIEmailRecipient r in _recipients)
            {
                // Linear scan with a case-insensitive compare; returns the first match.
                if (String.Compare(r.Address, address, true) == 0)
                {
                    return r;
                }
            }

            return null;
        }

        // ------------------------------------------------
        // Data Members

        private ObservableCollection<UIEmailRecipient> _recipients = new ObservableCollection<UIEmailRecipient>();
        /// <summary>
        /// Keyed by FullName lowercased at insertion time; Add, Remove and Clear keep it matched
        /// with _recipients.
        /// </summary>
        private Dictionary<string, UIEmailRecipient> _nameToRecipientMap = new Dictionary<string, UIEmailRecipient>();

    } // class EmailRecipientCollection
  
} // namespace TelviTec.FusionView.UILogic
