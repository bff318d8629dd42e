/*
 * Declares the constants, shared state and events of one part of a partial class built around a
 * UIProxy web service proxy. The state covers a static field that holds an instance of the class,
 * server login info, connection and login flags, a polling thread and a string-keyed map of
 * integer manual alarm states. Every event declared here passes a CyvitixError as its last
 * argument, and most also pass AsynchTransactionData.
 */
#region Using System
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32.SafeHandles;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;
#endregion Using System;

#region Namespace TelviTec.FusionView.UILogic

namespace TelviTec.FusionView.UILogic
{
    #region Class WebServiceWrapper
    #region Class WebServiceWrapper Definition
    public partial class WebServiceWrapper 
    #endregion Class WebServiceWrapper Definition
    {
        #region Constants

        private const int ACCEPTABLE_SERVER_DELAY = 10000;
        /// <summary>
        /// The four manual alarm request values are 0, 1, 2 and 4, so each non-zero value occupies
        /// its own bit.
        /// </summary>
        private const int MANUAL_ALARM_REQUEST_NONE = 0;
        private const int MANUAL_ALARM_REQUEST_ON = 1;
        private const int MANUAL_ALARM_REQUEST_OFF = 2;
        private const int MANUAL_ALARM_REQUEST_POSTPONED = 4;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Being static, this reference is shared by every instance of the class rather than held
        /// per object.
        /// </summary>
        private static WebServiceWrapper _webServiceWrapper;
        private UIProxy _wsProxy;
        private UIDeviceGroup _rootCameraGroup;
        private ServerLoginInfo _serverInfo;
        private object _sessionIdLocker;
        private ServerSearchResultConstraints _searchConstraints;
        /// <summary>
        /// Static, so one count is shared by all instances.
        /// </summary>
        private static int _reloadCounter;
        private bool _serverConnected;
        private bool _isLoggedIn;
        private Thread _pollingThread;
        private Dictionary<string, int> _manualAlarmState;
        /// <summary>
        /// A public mutable field, so any caller can set it directly without going through a
        /// method.
        /// </summary>
        public bool ForceServerException;

        #endregion Fields

        #region Delegates and Events
        #region Events implementation for the direct callers
        #region Camera events

        /// <summary>
        /// Internal events can be subscribed to only from within this assembly, unlike the public
        /// EventReconnectCamera and EventGetAlarmStream.
        /// </summary>
        internal event GenericEventHandler<ServerViqID, UICamera, AsynchTransactionData, CyvitixError> EventGetCamera;
        internal event GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> EventAddCamera;

        public event GenericEventHandler<UICamera, CyvitixError> EventReconnectCamera;

        internal event GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> EventUpdateCamera;

        #endregion Camera events

        #region Generic events

        internal event GenericEventHandler<object, AsynchTransactionData, CyvitixError> EventGetUIObject;

        #endregion Generic events

        #region Rule events

        internal event GenericEventHandler<UIRule, CyvitixError> EventUpdateRule;

        #endregion Rule events
        #endregion Events implementation for the direct callers

        #region Events implementation for the indirect callers
        #region Camera events
        internal event GenericEventHandler<List<UIIncident>, ServerViqID, CyvitixError> EventGetActiveIncidents;
        public event GenericEventHandler<ServerPlaylist[], AsynchTransactionData, CyvitixError> EventGetAlarmStream;

        #endregion Camera events
        #endregion Events implementation for the indirect callers
        #endregion Delegates and Events
    }
    #endregion Class WebServiceWrapper
}
#endregion Namespace TelviTec.FusionView.UILogic
