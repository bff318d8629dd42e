/*
 * Names RTSP response status codes, and each member's numeric value equals its code, so an integer
 * status can be cast directly to this type. A code without a member still casts, but it has no
 * name and fails Enum.IsDefined.
 */
namespace TelviTec.FusionView.Utilities
{
    public enum RtspStatus
    {
        Code_100_Continue = 100,

        /// <summary>
        /// These are the 2xx success codes; 250 is specific to RTSP rather than inherited from
        /// HTTP.
        /// </summary>
        Code_200_OK = 200,
        Code_201_Created = 201,
        Code_250_Low_on_Storage_Space = 250,

        Code_300_Multiple_Choices = 300,
        Code_301_Moved_Permanently = 301,
        Code_302_Moved_Temporarily = 302,
        Code_303_See_Other = 303,
        Code_304_Not_Modified = 304,
        Code_305_Use_Proxy = 305,

        Code_400_Bad_Request = 400,
        Code_401_Unauthorized = 401,
        Code_402_Payment_Required = 402,
        Code_403_Forbidden = 403,
        Code_404_Not_Found = 404,
        Code_405_Method_Not_Allowed = 405,
        Code_406_Not_Acceptable = 406,
        Code_407_Proxy_Authentication_Required = 407,
        Code_408_Request_Timeout = 408,
        Code_410_Gone = 410,
        Code_411_Length_Required = 411,
        Code_412_Precondition_Failed = 412,
        Code_413_Request_Entity_Too_Large = 413,
        Code_414_Request_URI_Too_Large = 414,
        Code_415_Unsupported_Media_Type = 415,
        /// <summary>
        /// Codes 451 through 463 are RTSP-specific client errors added to the HTTP set.
        /// </summary>
        Code_451_Parameter_Not_Understood = 451,
        Code_452_Conference_Not_Found = 452,
        Code_453_Not_Enough_Bandwidth = 453,
        Code_454_Session_Not_Found = 454,
        Code_455_Method_Not_Valid_in_This_State = 455,
        Code_456_Header_Field_Not_Valid_for_Resource = 456,
        Code_457_Invalid_Range = 457,
        Code_458_Parameter_Is_Read_Only = 458,
        Code_459_Aggregate_operation_not_allowed = 459,
        Code_460_Only_aggregate_operation_allowed = 460,
        Code_461_Unsupported_transport = 461,
        Code_462_Destination_unreachable = 462,
        Code_463_Key_management_Failure = 463,

        Code_500_Internal_Server_Error = 500,
        Code_501_Not_Implemented = 501,
        Code_502_Bad_Gateway = 502,
        Code_503_Service_Unavailable = 503,
        Code_504_Gateway_Timeout = 504,
        Code_505_RTSP_Version_not_supported = 505,
        /// <summary>
        /// Code 551 is specific to RTSP, and 505 refers to the RTSP protocol version.
        /// </summary>
        Code_551_Option_not_supported = 551,
    }
}
