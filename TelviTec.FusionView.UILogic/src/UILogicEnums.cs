namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The kind of search: the first four are the search category combo's items, in its order
    /// (SearchCategory casts the selected index). The other names of each value are the
    /// criteria type and the result type of that same search.
    /// </summary>
    public enum SearchType
    {
        RULE_VIOLATIONS = 0,
        ALL_VIDEO = 1,
        ARCHIVED_ALARMS = 2,
        ALL_ARCHIVED_VIDEO = 3,
        Appearance,
        ArchivedAppearance,
        Region,
        FindObject,
        ApplyNewFilter,
        AddToFilter,
        SearchByFace,
        SearchBySimilarFace,
        DwellAtLocationInThePast,
        DwellNearCameraInThePast,

        Basic = RULE_VIOLATIONS,
        Configuration = RULE_VIOLATIONS,
        Incidents = RULE_VIOLATIONS,
        Video = ALL_VIDEO,
        Videos = ALL_VIDEO,
        VideoArchive = ARCHIVED_ALARMS,
        VideoNotableEvent = ARCHIVED_ALARMS,
        ArchivedIncidents = ARCHIVED_ALARMS,
        Files = ALL_ARCHIVED_VIDEO,
        VideoApproved = ALL_ARCHIVED_VIDEO,
    }

    /// <summary>
    /// One search criterion; SearchManager fires it when the criterion is changed or removed.
    /// The other names of each value are the same criterion as the controls name it.
    /// </summary>
    public enum SearchCriteria
    {
        None,
        Activity,
        Time,
        Camera,
        AcknowledgementDelay,
        AlarmInput,
        ObjectType,
        RuleName,
        ObjectAppearance,
        DwellTime,
        SceneChange,

        AcknowledgeDelay = AcknowledgementDelay,
        AckDelayRequired = AcknowledgementDelay,
        Objects = ObjectType,
        SrchObjects = ObjectType,
        filter_dwell_time = DwellTime,
    }

    public enum SearchPageMode
    {
        ThumbNails,
        List,
    }

    public enum TrainingErrorCode
    {
        OK,
        NotEnoughData,
    }

    public enum eTrainingIncidentType
    {
        eUnknown,
        eTrueAlarm,
        eFalseAlarm,
    }

    /// <summary>
    /// Messages between the main window and its extended views; sent as int, so the order is the
    /// wire format.
    /// </summary>
    public enum MessageType
    {
        RestoreSize,
        AddCamera,
        AddSeveralCameras,
        CloseCamera,
        EnableAlarms,
        DisableAlarms,
        UpdateIQTrackConfig,
        UpdatePreferences,
        ExtensionStarted,
        CameraAdded,
        CameraRemoved,
        AvailableSpaceChanged,
        Information,
        LocateDevice,
        IgnoreAlarms,
        MonitorAlarms,
        ConfigureCamera,
        ConfigureRules,
        ConfigureRegions,
        ConfigureIQTrack,
        Reconnect,
        EditConnection,
        ForceLogin,
        ReviewConnections,
        LoginToCamera,
        LogoutfromCamera,
        Advanced,
        CleanAfterLiveVideoDrag,
    }

    public enum ExportStatus
    {
        Pending,
        Completed,
        Unavailable,
    }

    public enum eNotificationServerType
    {
        InvalidProtocolType,
        FTP,
        HTTP,
    }

    public enum AsyncTransactionType
    {
        None,
        Simple,
        Update,
        GetCameraAsync,
        AddCameraAsync,
        GetCameraRulesAsync,
        GetRuleAsync,
        GetRulesForCameraGroupAsync,
        GetVideoServerEssentialsAsync,
        GetCameraGroupContentAsync,
    }

    /// <summary>
    /// Operator rights: 0 to 16 index SecurityManager's translation table and the permission
    /// check boxes; the other names are the same rights as the windows ask for them.
    /// </summary>
    public enum OperatorRights
    {
        AlarmAck,
        FalseAlarms,
        HistoricVideo,
        AudioListen,
        AudioTalk,
        RulesRead,
        CameraSettingsRead,
        CameraSettingsWrite,
        Search,
        RulesEdit,
        GlobalView,
        Archive,
        AlarmDelete,
        BatchAlarmAck,
        ExportVideo,
        CacheVideo,
        Teach,

        PLAY_VIDEO_RIGHT = HistoricVideo,
        CanSearch = Search,
        SystemConfiguration = CameraSettingsRead,
        SetupMode = CameraSettingsWrite,
        CanConfigureCamera = CameraSettingsWrite,
        CanAdvanced = CameraSettingsWrite,
        CanManageCameraServer = CameraSettingsWrite,
        CanModifyCameraTree = RulesEdit,
        CanForceLogin = Teach,
    }
}
