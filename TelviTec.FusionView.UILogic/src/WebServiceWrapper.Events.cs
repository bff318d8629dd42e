/*
 * Declares the events that WebServiceWrapper uses to report finished requests: historical stream
 * and stream updates, camera lookups, camera rules, camera settings, archiver configuration and
 * camera email recipients. Most handlers receive a result together with a CyvitixError, and
 * several also receive the transaction data of the call.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Description;
using System.Windows.Forms;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
  public partial class WebServiceWrapper
  {
    /// <summary>
    /// Raised when a historical stream request finishes; handlers get the playlists, the
    /// transaction data of the call and a CyvitixError.
    /// </summary>
    public event GenericEventHandler<ServerPlaylist[], AsynchTransactionData, CyvitixError> EventGetHistoricalStream;

    /// <summary>
    /// Carries the same arguments as EventGetHistoricalStream: playlists, transaction data and a
    /// CyvitixError.
    /// </summary>
    public event GenericEventHandler<ServerPlaylist[], AsynchTransactionData, CyvitixError> EventUpdateStream;

    /// <summary>
    /// Uses the non-generic handler, so subscribers get no result, transaction data or error.
    /// </summary>
    public event GenericEventHandler EventReleaseStream;

    /// <summary>
    /// Internal, so only code in this assembly can subscribe; handlers receive both the ServerViqID
    /// and its UICamera.
    /// </summary>
    internal event GenericEventHandler<ServerViqID, UICamera, AsynchTransactionData, CyvitixError> EventGetCameraFor_GetCameraGroupContent;

    public event GenericEventHandler<List<UIRule>, AsynchTransactionData, CyvitixError> EventGetCameraRules;

    /// <summary>
    /// Takes AsynchTransactionDataWithParameter rather than the plain AsynchTransactionData.
    /// </summary>
    public event GenericEventHandler<List<UIRule>, AsynchTransactionDataWithParameter, CyvitixError> EventGetCameraRulesFor_GetRulesForCameraGroup;

    /// <summary>
    /// Passes only the UICamera and carries no error argument.
    /// </summary>
    internal event GenericEventHandler<UICamera> EventGetCameraCompleted_LoggedIn;

    public event GenericEventHandler<ServerTypedNamedValue[], AsynchTransactionData, CyvitixError> EventCameraSettings;

    public event GenericEventHandler<ArchiverCameraConfiguration, CyvitixError> EventSetArchiverCameraConfigurationCompleted;

    /// <summary>
    /// Pairs the recipient list with the ServerViqID it belongs to.
    /// </summary>
    public event GenericEventHandler<ServerViqID, List<UIEmailRecipient>, CyvitixError> EventGetCameraEmailRecipientsCompleted;

    public event GenericEventHandler<UIEmailRecipient, CyvitixError> EventAddCameraEmailRecipientCompleted;

    public event GenericEventHandler<UIEmailRecipient, CyvitixError> EventUpdateCameraEmailRecipientCompleted;
  }
}
