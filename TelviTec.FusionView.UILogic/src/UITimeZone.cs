namespace TelviTec.FusionView.UILogic
{
    using System;
    using System.Collections.Generic;
    using TelviTec.FusionView.Utilities;

    /// <summary>
    /// Timezone reference data source
    /// </summary>
    public class UITimeZone
    {
        /// <summary>
        /// This is the key Find searches on after legacy aliases are resolved, such as
        /// "America/Chicago". Legacy codes like "CST" live only in the alias table.
        /// </summary>
        public string CameraZoneName;       // camera CST or US/Pacific, etc
        public string DisplayName;          // "(UTC-06:00) Central Time (US & Canada)"
        /// <summary>
        /// Must be an ID that TimeZoneInfo.FindSystemTimeZoneById accepts on the host machine. If
        /// it is not, conversion silently falls back to UTC.
        /// </summary>
        public string WindowsTimeZoneID;    // Time zone ID recognized by .Net - "Central Standard Time"
        /// <summary>
        /// Base offset in hours, not counting daylight saving. Fractional values such as -3.5 and
        /// 5.5 cover half-hour zones.
        /// </summary>
        public double UtcDelta;              // -6.0, 6.0
        public bool HasDST;                 // Does it practice daylight saving time?

        /// <summary>
        /// Stores the values as given. Zones are normally created only through zone() during Init,
        /// which also registers them for lookup.
        /// </summary>
        public UITimeZone(string cameraZoneName, string displayName, string windowsTimeZoneID, double utcDelta, bool hasDST)
        {
            CameraZoneName = cameraZoneName;
            DisplayName = displayName;
            WindowsTimeZoneID = windowsTimeZoneID;
            UtcDelta = utcDelta;
            HasDST = hasDST;
        }

        /// <summary>
        /// This must run once before Find, GetList or GetCameraTimeFromUtc give any results.
        /// Calling it again appends duplicates to the list, and the map silently keeps one copy of
        /// each.
        /// </summary>
        public static void Init()
        {
            // see http://en.wikipedia.org/wiki/List_of_tz_zones 

            // Forward Slash TZ	        Legacy TZ	Windows TZ ID				dotnet Tz

            // Pacific/Pago_Pago                MIT
            // Pacific/Niue                 Pacific/Rarotonga               (UTC-11:00) Pacific/Niue (TZ-11)
            // Pacific/Rarotonga                                            Cook Islands Standard Time
            // Pacific/Fakaofo
            zone("Pacific/Pago_Pago",     "(UTC-11:00) American Samoa Time", "UTC-11", -11, false);

            // Pacific/Honolulu                 HST		Hawaiian Standard Time (UTC-10:00) Pacific/Honolulu (TZ-10)
            zone("Pacific/Honolulu",      "(UTC-10:00) Hawaii Standard Time", "Hawaiian Standard Time", -10, false);

            // America/Anchorage                AST		Alaskan Standard Time (UTC-09:00) America/Anchorage (TZ-9)
            zone("America/Anchorage",     "(UTC-09:00) Alaskan Time", "Alaskan Standard Time", -9, true);

            // America/Los_Angeles  (US/Pacific)PST		Pacific Standard Time (UTC-08:00) America/Los Angeles
            zone("America/Los_Angeles",   "(UTC-08:00) US Pacific Time", "Pacific Standard Time", -8, true);

            // America/Denver ( US/Mountain ) MST Mountain Standard Time (UTC-07:00) America/Denver (TZ-7)
            zone("America/Phoenix",      "(UTC-07:00) Arizona", "US Mountain Standard Time", -7, false);
            // Phoenix and Denver share the -7 offset and differ only in HasDST, so two entries are
            // needed. Legacy "MST" maps to Denver, and "US/Arizona" maps to Phoenix.
            zone("America/Denver",        "(UTC-07:00) US Mountain Time", "Mountain Standard Time", -7, true);

            // America/Chicago ( US/Central ) CST Central Standard Time (UTC-06:00) US/Central
            zone("America/Chicago", "(UTC-06:00) US Central Time", "Central Standard Time", -6, true);

            // America/New_York ( US/Eastern ) EST Eastern Standard Time (UTC-05:00) America/New York
            // America/Bogota                  SouthAmerica/Bogota Colombia Standard Time (UTC-05:00) SouthAmerica/Bogota
            zone("Etc/GMT+5", "(UTC-05:00) Bogota, Lima, Quito", "SA Pacific Standard Time", -5, false);
            // The Etc/GMT+5 entry above stands for UTC-05:00, because the sign in Etc names is
            // inverted. That keeps it distinct from New York, which observes daylight saving.
            zone("America/New_York", "(UTC-05:00) US Eastern Time", "Eastern Standard Time", -5, true);

            // America/Halifax ( Canada/Atlantic ) PRT Atlantic Standard Time (UTC-04:00) Canada/Atlantic
            // America/Santiago                    Chile/Continental Pacific SA Standard Time (UTC-04:00) Chile/Continental
            zone("Etc/GMT+4", "(UTC-04:00) Georgetown, La Paz, Manaus, San Juan", "SA Western Standard Time", -4, false);
            zone("America/Halifax", "(UTC-04:00) Atlantic Time (Canada)", "Atlantic Standard Time", -4, true);

            // America/St_Johns: CNT Newfoundland Standard Time (UTC-03:30) Canada (St. John's)
            zone("America/St_Johns", "(UTC-03:30) Newfoundland Time", "Newfoundland Standard Time", -3.5, true);

            // America/Buenos_Aires                AGT Argentina Standard Time (UTC-03:00) America/Buenos Aires
            // America/Sao_Paulo ( Brazil/East )   AGT E. South America Standard Time (UTC-03:00) Brazil/East
            zone("Etc/GMT+3", "(UTC-03:00) Argentina Standard Time", "Argentina Standard Time", -3, false);
            // Legacy "AGT" and "Brazil/East" both map here, not to the Etc/GMT+3 Argentina entry,
            // which has no legacy alias.
            zone("America/Sao_Paulo", "(UTC-03:00) Brasilia", "E. South America Standard Time", -3, true);

            // Atlantic/South_Georgia  GMT-2			UTC-02 (UTC-02:00) Coordinated Universal Time-02
            zone("Etc/GMT+2", "(UTC-02:00) Coordinated Universal Time-02", "UTC-02", -2, false);

            //Atlantic/Azores     GMT-1			Azores Standard Time (UTC-01:00) Azores
            //Atlantic/Cape_Verde                 Cape Verde Standard Time (UTC-01:00) Cape Verde Is.
            zone("Etc/GMT+1", "(UTC-01:00) Cape Verde Standard Time", "Cape Verde Standard Time", -1, false);

            //                                          GMT			UTC (UTC) Coordinated Universal Time
            //                                          Greenwich Standard Time (UTC) Greenwich Mean Time : Dublin,Edinburgh, ...
            zone("UTC", "(UTC) Coordinated Universal Time", "Greenwich Standard Time", 0, false);
            // UTC and London both have a delta of 0. Only London has DST, and neither has a legacy
            // alias, so a camera has to report the full name to match either one.
            zone("Europe/London", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", "GMT Standard Time", 0, true);

            //                                                             Western Europe Standard Time (UTC+01:00) Amsterdam,Berlin,Bern,Rome
            //                                                             Romance Standard Time (UTC+01:00) Brussels, Copenhagen, Madrid, Paris
            //                                                             W. Central Africa Standard Time (UTC+01:00) West Central Africa
            //                                                             Central Europe Standard Time (UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague
            //                                                             CENTRALEUROPEAN Central Standard Time (UTC+01:00) Sarajevo, Skopje, Sofija, Vilnius, Warsaw, Zagreb
            zone("Etc/GMT-1", "(UTC+01:00) West Central Africa", "W. Central Africa Standard Time", 1, false);
            // Legacy "CET" maps here. Etc/GMT-1 (UTC+01:00) has no alias.
            zone("Europe/Paris", "(UTC+01:00) Central European Time", "Central European Standard Time", 1, true);

            //                                                             South Africa Standard Time (UTC+02:00) Harare, Pretoria
            zone("Africa/Johannesburg", "(UTC+02:00) South Africa Standard Time", "South Africa Standard Time", 2, false);

            //                                                             EET_DST E. Europe Standard Time (UTC+02:00) Bucharest
            //                                                             FLE E. Europe Standard Time (UTC+02:00) Kiev, Tallinn, Sofija, Riga
            //                                                             Israel Standard Time (UTC+02:00) Jerusalem
            //                                                             Egypt Standard Time (UTC+02:00) Cairo
            zone("Europe/Bucharest", "(UTC+02:00) Eastern European Time", "E. Europe Standard Time", 2, true);

            // Africa/Nairobi                      East Africa Standard Time (UTC+03:00) Nairobi
            zone("Africa/Nairobi", "(UTC+03:00) East Africa Standard Time", "E. Africa Standard Time", 3, false);

            // Asia/Yerevan                        Caucasus Standard Time (UTC+04:00) Yerevan
            zone("Asia/Yerevan", "(UTC+04:00) Caucasus Standard Time", "Caucasus Standard Time", 4, false);
            // Asia/Karachi                        Pakistan Standard Time (UTC+05:00) Karachi
            zone("Asia/Karachi", "(UTC+05:00) Pakistan Standard Time", "Pakistan Standard Time", 5, false);
            // Asia/Calcutta                       India Standard Time (UTC+05:30) India
            zone("Asia/Calcutta", "(UTC+05:30) India Standard Time", "India Standard Time", 5.5, false);
            // Asia/Dhaka                          Bangladesh Standard Time (UTC+06:00) Sri Jayawardenepura
            zone("Asia/Dhaka", "(UTC+06:00) Bangladesh Standard Time", "Bangladesh Standard Time", 6, false);
            // Asia/Bangkok                        SE Asia Standard Time (UTC+07:00) Jakarta, Hanoi, Bangkok
            zone("Asia/Bangkok", "(UTC+07:00) SE Asia Standard Time", "SE Asia Standard Time", 7, false);
            // Asia/Shanghai                       China Standard Time (UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi
            zone("Asia/Shanghai", "(UTC+08:00) China Standard Time", "China Standard Time", 8, false);
            // Australia/Perth                     W. Australia Standard Time (UTC+08:00) Perth
            zone("Australia/Perth", "(UTC+08:00) Perth", "W. Australia Standard Time", 8, false);
            // Asia/Tokyo                          Tokyo Standard Time (UTC+09:00) Osaka, Sapporo, Tokyo
            // Asia/Seoul                          Korea Standard Time (UTC+09:00) Seoul
            zone("Asia/Tokyo", "(UTC+09:00) Japan/Korea Standard Time", "Tokyo Standard Time", 9, false);
            // Australia/Darwin                   Australia/North AUS Central Standard Time (UTC+09:30) Darwin
            zone("Australia/Darwin", "(UTC+09:30) Darwin", "AUS Central Standard Time", 9.5, false);

            //                                                             Cen. Australia Standard Time
            //                                                             Australia/South    Australia/Adelaide Cen. Australia Standard Time (UTC+09:30) Adelaide
            zone("Australia/Adelaide", "(UTC+09:30) Adelaide", "Cen. Australia Standard Time", 9.5, true);

            //                                                             E. Australia Standard Time (UTC+10:00) Brisbane
            //                                                             Tasmania/Hobart    Australia/Tasmania Tasmania Standard Time (UTC+10:00) Hobart
            zone("Etc/GMT-10", "(UTC+10:00) Brisbane", "E. Australia Standard Time", 10, false);

            //                                                             Aus/NSW NSW        Australia/NSW AUS Eastern Standard Time (UTC+10:00) Canberra, Melbourne, Sydney
            zone("Australia/Sydney", "(UTC+10:00) Canberra, Melbourne, Sydney", "AUS Eastern Standard Time", 10, true);

            //                                                             West Pacific Standard Time (UTC+10:00) Guam, Port Moresby
            //                                                             Pacific/Efate      Pacific/Bougainville Central Pacific Standard Time (UTC+11:00) Solomon Is., New Caledonia
            zone("Pacific/Guadalcanal", "(UTC+11:00) Solomon Islands Standard Time", "Central Pacific Standard Time", 11, false);

            //                                                             Fiji Standard Time (UTC+12:00) Fiji
            //                                                             Kamchatka Standard Time (UTC+12:00) Petropavlovsk-Kamchatsky
            //                                                             NZ New Zealand Standard Time (UTC+12:00) Auckland, Wellington
            //                                                             Tonga/Tongatapu    Pacific/Tongatapu Tonga Standard Time (UTC+13:00) Nuku'alofa
            zone("Pacific/Auckland", "(UTC+12:00) New Zealand Time", "New Zealand Standard Time", 12, true);

            //                                                             Samoa Standard Time (UTC+13:00) Independent State of Samoa
            zone("Pacific/Apia", "(UTC+13:00) Samoa Time", "Samoa Standard Time", 13, true);
        }
        
        public static UITimeZone Find(string cameraTimeZone)
        {
            UITimeZone result = null;

            // Legacy and truncated codes are rewritten first, so "CST" and "America/Los_Ang" both
            // end up at a full zone name before the lookup. Only one hop is taken, so every mapped
            // value must itself be a key that Init registers.
            if (_oldToNewMap.ContainsKey(cameraTimeZone))
            {
                cameraTimeZone = _oldToNewMap[cameraTimeZone];
            }

            // Returns null when the name matches neither table, and also when Init has not run
            // yet, because _tzMap starts empty. A null cameraTimeZone makes ContainsKey throw
            // ArgumentNullException rather than return null.
            if (_tzMap.ContainsKey(cameraTimeZone))
            {
                result = _tzMap[cameraTimeZone];
            }

            return result;
        }

        public static List<UITimeZone> GetList()
        {
            // Returns the live static list, not a copy. Anything a caller adds or removes changes
            // what every later caller sees.
            return _tzList;
        }

        /// <summary>
        /// The code may be a legacy name, a truncated name or a full name, since it goes through
        /// Find. The returned DateTime keeps the camera's wall-clock time.
        /// </summary>
        public static DateTime GetCameraTimeFromUtc(string telviTecTimeZoneCode, DateTime utc)
        {
            DateTime cameraTime = utc;
            string windowsTimeZone = null;
            TimeZoneInfo tzi = null;

            // first find current
            UITimeZone zone = UITimeZone.Find(telviTecTimeZoneCode);
            if (zone != null)
            {
                try
                {
                    windowsTimeZone = zone.WindowsTimeZoneID;
                    // This throws TimeZoneNotFoundException when the ID is not in this machine's
                    // registry, for example "UTC-11" or "UTC-02" on an older Windows install. The
                    // exception is logged and the code falls back to treating the time as already
                    // local.
                    tzi = TimeZoneInfo.FindSystemTimeZoneById(windowsTimeZone);
                }
                catch (Exception e)
                {
                    Logger.GetInstance().WriteError(e.Message);
                    tzi = null;
                }
            }

            // When the zone is unknown or the Windows ID cannot be resolved, the UTC value is
            // returned unchanged and nothing signals the fallback. Callers cannot tell a converted
            // time from an unconverted one.
            if (tzi != null) // found one, convert
            {
                // Uses the Windows rules, so daylight saving is applied for the actual date.
                // UtcDelta and HasDST are not consulted here. For example, 18:00 UTC on a July
                // date in "America/Chicago" gives 13:00 (UTC-5), while the table says -6.
                cameraTime = TimeZoneInfo.ConvertTimeFromUtc(utc, tzi);
            }

            return cameraTime;
        }

        private static void zone(string cameraZoneName, string displayName, string windowsTimeZoneID, double utcDelta, bool hasDST)
        { // match up position here with wtz list
            // The cameraZoneName becomes the lookup key and must match exactly, including case,
            // because the dictionaries use the default comparer.
            UITimeZone tz = new UITimeZone(cameraZoneName, displayName, windowsTimeZoneID, utcDelta, hasDST);

            // GetList shows zones in the order Init adds them, which runs from UTC-11 to UTC+13.
            // Zones that share an offset are added with the non-DST one first. A new zone has to
            // go at its offset position to keep the list sorted.
            _tzList.Add(tz);
            // Assigning by index means a name registered twice keeps only the later entry in the
            // map, while the list holds both. Find and GetList would then disagree.
            _tzMap[cameraZoneName] = tz;
        }

        /// <summary>
        /// Both collections are static and unsynchronized. Init must finish before other threads
        /// read them.
        /// </summary>
        private static Dictionary<string, UITimeZone> _tzMap = new Dictionary<string, UITimeZone>();
        private static List<UITimeZone> _tzList = new List<UITimeZone>();

        /// <summary>
        /// Maps the old ezone zone format to the new olsen format.
        /// </summary>
        /// <remarks>Reference used when creating mappings: http://en.wikipedia.org/wiki/Tz_database </remarks>
        private static Dictionary<string, string> _oldToNewMap = new Dictionary<string, string>()
        {
            {"AGT" , "America/Sao_Paulo"},
            {"AET" , "Australia/Sydney"},
		    {"EET" , "Europe/Bucharest"},

            {"MIT" , "Pacific/Pago_Pago"},

            {"HST" , "Pacific/Honolulu"},
  		    {"PST" , "America/Los_Angeles"},
            {"MST" , "America/Denver"},
		    {"CST" , "America/Chicago"},
            {"EST" , "America/New_York"},
            {"PRT" , "America/Halifax"},
            {"CNT" , "America/St_Johns"},

            {"CET" , "Europe/Paris"},

		    {"EAT" , "Africa/Nairobi"},

		    {"NET" , "Asia/Yerevan"},

            {"PLT" , "Asia/Karachi"},
            {"BST" , "Asia/Dhaka"},
            {"VST" , "Asia/Bangkok"},
            {"CTT" , "Asia/Shanghai"},
            {"JST" , "Asia/Tokyo"},

		    {"SST" , "Pacific/Guadalcanal"},
            {"NST" , "Pacific/Auckland"},          
            {"Brazil/East" , "America/Sao_Paulo"},
		    {"US/Alaska" , "America/Anchorage"},
            {"US/Arizona" , "America/Phoenix"},
            {"Europe/Buchares" , "Europe/Bucharest"},

            {"Africa/Johannes" , "Africa/Johannesburg"},
            
            {"Australia/Darwi" , "Australia/Darwin"},
            {"Australia/Adela" , "Australia/Adelaide"},
            {"Australia/Sydne" , "Australia/Sydney"},
            {"Pacific/Pago_Pa" , "Pacific/Pago_Pago"},
            {"Pacific/Honolul" , "Pacific/Honolulu"},
            {"America/Anchora" , "America/Anchorage"},
            {"America/Los_Ang" , "America/Los_Angeles"},
            {"America/New_Yor" , "America/New_York"},
            {"America/St_John" , "America/St_Johns"},
            {"America/Sao_Pau" , "America/Sao_Paulo"},
            {"Pacific/Guadalc" , "Pacific/Guadalcanal"},
            {"Pacific/Aucklan" , "Pacific/Auckland"},
        };
    }
}
