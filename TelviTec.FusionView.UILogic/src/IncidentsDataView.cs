/*
 * Keeps a DataView row filter built from two parts, a static filter and a dynamic filter, and
 * rebuilds RowFilter whenever either part is set to a new value. When both are non-empty they are
 * joined as static AND (dynamic); otherwise the non-empty one is used alone, and two empty parts
 * clear filtering. Each real change raises a flag that stays set until a caller resets it.
 */
using System;
using System.Diagnostics;

namespace TelviTec.FusionView.UILogic
{
    public class IncidentsDataView : System.Data.DataView
    {
        /// <summary>
        /// Set by either filter setter on a real change; nothing here clears it, so the caller
        /// resets it through FilterChanged after reacting.
        /// </summary>
        bool _filterChanged;
        /// <summary>
        /// Starts empty, so with the default constructor a later dynamic
        /// filter is used alone.
        /// </summary>
        private string _staticFilter = "";
        private string _dynamicFilter = "";

        public IncidentsDataView()
        {
        }

        public IncidentsDataView(string defaultFilter)
        {
            _staticFilter = defaultFilter;
            // Applies the default filter directly; FilterChanged stays false because this is the
            // starting state, not a change.
            RowFilter = _staticFilter;
        }
        
        public string StaticFilter
        {
            set
            {
                // Assigning the same text is ignored, so RowFilter is not rebuilt and the flag is
                // not raised.
                if (_staticFilter != value)
                {
                    _filterChanged = true;
                    _staticFilter = value;
                    if (_staticFilter != String.Empty)
                    {
                        if (_dynamicFilter != String.Empty)
                        {
                            // For example static "Severity > 2" with dynamic "Node = 'A'" gives
                            // "Severity > 2 AND (Node = 'A')".
                            RowFilter = String.Format("{0} AND ({1})", _staticFilter, _dynamicFilter);
                        }
                        else
                        {
                            RowFilter = _staticFilter;
                        }
                    }
                    else
                    {
                        RowFilter = _dynamicFilter;
                    }
                }
            }
            get { return _staticFilter; }
        }

        public string DynamicFilter
        {
            set
            {
                if (_dynamicFilter != value)
                {
                    // get an instance of the current incident manager
                    // and log that a filter has been changed
                   
                    if (IncidentManager.GetInstance() != null)
                    {
                        IncidentManager.GetInstance().WriteToIncidentLog(System.Diagnostics.TraceLevel.Verbose, "DynamicFilter filter: " + value );
                    }

                    _filterChanged = true;
                    _dynamicFilter = value;
                    // Repeats the StaticFilter setter's composition so the result does not depend
                    // on which part was set last.
                    if (_staticFilter != String.Empty)
                    {
                        if (_dynamicFilter != String.Empty)
                        {
                            RowFilter = String.Format("{0} AND ({1})", _staticFilter, _dynamicFilter);
                        }
                        else
                        {
                            RowFilter = _staticFilter;
                        }
                    }
                    else
                    {
                        RowFilter = _dynamicFilter;
                    }
                }
            }
            get { return _dynamicFilter; }
        }

        public bool FilterChanged
        {
            get { return _filterChanged; }
            set { _filterChanged = value; }
        }
    }
}
