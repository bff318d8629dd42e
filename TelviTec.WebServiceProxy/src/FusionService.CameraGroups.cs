using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System;
using System.Xml.Serialization;
using System.Xml;

namespace TelviTec.WebServiceProxy {

public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {

    /// <summary>
    /// InvokeAsync hands this callback to the synchronization context captured when the call
    /// started, so subscribers run on that context's thread. When nobody is subscribed, the result
    /// and any error are dropped without notice.
    /// </summary>
    private void OngetRootCameraGroupOperationCompleted(object arg) {
        if ((this.getRootCameraGroupCompleted != null)) {
            // The cast holds because InvokeAsync always passes its completion callback an
            // InvokeCompletedEventArgs.
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getRootCameraGroupCompleted(this, new getRootCameraGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    /// <summary>
    /// The return element name and the request and response namespaces must match what the server
    /// reads and writes. If they differ, the RPC-encoded reply cannot be mapped back onto this
    /// method.
    /// </summary>
    [return: System.Xml.Serialization.SoapElementAttribute("getRootCameraGroupReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerCameraGroup getRootCameraGroup(string sessionId) {
        // The string must equal this method's own name, because Invoke looks up the call's SOAP
        // metadata by the name of the proxy method. Renaming the method without changing the
        // string fails only at run time. The array is serialized by position, so its order must
        // follow the parameter list.
        object[] results = this.Invoke("getRootCameraGroup", new object[] {
                    sessionId});
        // The return value is always the first element of results. A null there passes through the
        // cast unchanged, and an object of any other type throws InvalidCastException.
        return ((ServerCameraGroup)(results[0]));
    }
    
    /// <summary>
    /// Starts the call without blocking. Each IAsyncResult returned here must go to exactly one
    /// EndgetRootCameraGroup call, and that is where a SOAP fault or transport error surfaces.
    /// </summary>
    public System.IAsyncResult BegingetRootCameraGroup(string sessionId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getRootCameraGroup", new object[] {
                    sessionId}, callback, asyncState);
    }
    
    /// <summary>
    /// Blocks until the call has finished if it has not already, then rethrows any fault raised
    /// while it ran.
    /// </summary>
    public ServerCameraGroup EndgetRootCameraGroup(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerCameraGroup)(results[0]));
    }
    
    /// <summary>
    /// This overload passes a null user state, so only one call without a state can be pending at a
    /// time on this instance. Starting a second one before the first completes throws
    /// InvalidOperationException.
    /// </summary>
    public void getRootCameraGroupAsync(string sessionId) {
        this.getRootCameraGroupAsync(sessionId, null);
    }
    
    /// <summary>
    /// The user state is the key for the pending call. It must be unique among this instance's
    /// outstanding async calls, and CancelAsync takes it to cancel that call.
    /// </summary>
    public void getRootCameraGroupAsync(string sessionId, object userState) {
        // The callback delegate is built on the first async call and reused by every later call of
        // this operation.
        if ((this.getRootCameraGroupOperationCompleted == null)) {
            this.getRootCameraGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRootCameraGroupOperationCompleted);
        }
        this.InvokeAsync("getRootCameraGroup", new object[] {
                    sessionId}, this.getRootCameraGroupOperationCompleted, userState);
    }

    /// <summary>
    /// This handler and the operations after it repeat the pattern above. Each operation has a
    /// synchronous call, a Begin/End pair, and two async overloads that share one lazily built
    /// callback. The string passed to Invoke always matches the proxy method's name.
    /// </summary>
    private void OnaddCameraGroupOperationCompleted(object arg) {
        if ((this.addCameraGroupCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.addCameraGroupCompletedField(this, new addCameraGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("addCameraGroupReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerViqID addCameraGroup(string sessionId, ServerViqID parentGroupId, ServerCameraGroupData data) {
        // parentGroupId and data are sent after the session id, in this order, matching the
        // parameter list.
        object[] results = this.Invoke("addCameraGroup", new object[] {
                    sessionId,
                    parentGroupId,
                    data});
        // The server's reply comes back as a single ServerViqID in results[0].
        return ((ServerViqID)(results[0]));
    }
    
    public System.IAsyncResult BeginaddCameraGroup(string sessionId, ServerViqID parentGroupId, ServerCameraGroupData data, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("addCameraGroup", new object[] {
                    sessionId,
                    parentGroupId,
                    data}, callback, asyncState);
    }
    
    public ServerViqID EndaddCameraGroup(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerViqID)(results[0]));
    }
    
    public void addCameraGroupAsync(string sessionId, ServerViqID parentGroupId, ServerCameraGroupData data) {
        this.addCameraGroupAsync(sessionId, parentGroupId, data, null);
    }
    
    public void addCameraGroupAsync(string sessionId, ServerViqID parentGroupId, ServerCameraGroupData data, object userState) {
        // The callback is created once here and reused; any handler attached to the completion
        // event later still receives the result.
        if ((this.addCameraGroupOperationCompleted == null)) {
            this.addCameraGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddCameraGroupOperationCompleted);
        }
        this.InvokeAsync("addCameraGroup", new object[] {
                    sessionId,
                    parentGroupId,
                    data}, this.addCameraGroupOperationCompleted, userState);
    }

    private void OnmoveCameraOperationCompleted(object arg) {
        if ((this.moveCameraCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.moveCameraCompletedField(this, new moveCameraCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("moveCameraReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerViqID moveCamera(string sessionId, ServerViqID cameraId, ServerViqID targetGroupId) {
        // cameraId and targetGroupId share a type, so swapping them compiles. The order in this
        // array decides which one the server receives as which.
        object[] results = this.Invoke("moveCamera", new object[] {
                    sessionId,
                    cameraId,
                    targetGroupId});
        return ((ServerViqID)(results[0]));
    }
    
    public System.IAsyncResult BeginmoveCamera(string sessionId, ServerViqID cameraId, ServerViqID targetGroupId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("moveCamera", new object[] {
                    sessionId,
                    cameraId,
                    targetGroupId}, callback, asyncState);
    }
    
    public ServerViqID EndmoveCamera(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerViqID)(results[0]));
    }
    
    public void moveCameraAsync(string sessionId, ServerViqID cameraId, ServerViqID targetGroupId) {
        this.moveCameraAsync(sessionId, cameraId, targetGroupId, null);
    }
    
    public void moveCameraAsync(string sessionId, ServerViqID cameraId, ServerViqID targetGroupId, object userState) {
        if ((this.moveCameraOperationCompleted == null)) {
            this.moveCameraOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmoveCameraOperationCompleted);
        }
        this.InvokeAsync("moveCamera", new object[] {
                    sessionId,
                    cameraId,
                    targetGroupId}, this.moveCameraOperationCompleted, userState);
    }

    private void OnmoveCameraGroupOperationCompleted(object arg) {
        if ((this.moveCameraGroupCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.moveCameraGroupCompletedField(this, new moveCameraGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("moveCameraGroupReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerViqID moveCameraGroup(string sessionId, ServerViqID cameraGroupId, ServerViqID targetGroupId) {
        // As with moveCamera, both ids are ServerViqID, so only their position in this array tells
        // the server which group moves and which group receives it.
        object[] results = this.Invoke("moveCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    targetGroupId});
        return ((ServerViqID)(results[0]));
    }
    
    public System.IAsyncResult BeginmoveCameraGroup(string sessionId, ServerViqID cameraGroupId, ServerViqID targetGroupId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("moveCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    targetGroupId}, callback, asyncState);
    }
    
    public ServerViqID EndmoveCameraGroup(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerViqID)(results[0]));
    }
    
    public void moveCameraGroupAsync(string sessionId, ServerViqID cameraGroupId, ServerViqID targetGroupId) {
        this.moveCameraGroupAsync(sessionId, cameraGroupId, targetGroupId, null);
    }
    
    public void moveCameraGroupAsync(string sessionId, ServerViqID cameraGroupId, ServerViqID targetGroupId, object userState) {
        if ((this.moveCameraGroupOperationCompleted == null)) {
            this.moveCameraGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmoveCameraGroupOperationCompleted);
        }
        this.InvokeAsync("moveCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    targetGroupId}, this.moveCameraGroupOperationCompleted, userState);
    }

    private void OnupdateCameraGroupOperationCompleted(object arg) {
        if ((this.updateCameraGroupCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.updateCameraGroupCompletedField(this, new updateCameraGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("updateCameraGroupReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerViqID updateCameraGroup(string sessionId, ServerViqID cameraGroupId, ServerCameraGroupData data) {
        // The group id comes before the data, the reverse of addCameraGroup, where the data
        // follows a parent id. Each array must follow its own method's signature.
        object[] results = this.Invoke("updateCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    data});
        return ((ServerViqID)(results[0]));
    }
    
    public System.IAsyncResult BeginupdateCameraGroup(string sessionId, ServerViqID cameraGroupId, ServerCameraGroupData data, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("updateCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    data}, callback, asyncState);
    }
    
    public ServerViqID EndupdateCameraGroup(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerViqID)(results[0]));
    }
    
    public void updateCameraGroupAsync(string sessionId, ServerViqID cameraGroupId, ServerCameraGroupData data) {
        this.updateCameraGroupAsync(sessionId, cameraGroupId, data, null);
    }
    
    public void updateCameraGroupAsync(string sessionId, ServerViqID cameraGroupId, ServerCameraGroupData data, object userState) {
        if ((this.updateCameraGroupOperationCompleted == null)) {
            this.updateCameraGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateCameraGroupOperationCompleted);
        }
        this.InvokeAsync("updateCameraGroup", new object[] {
                    sessionId,
                    cameraGroupId,
                    data}, this.updateCameraGroupOperationCompleted, userState);
    }

    private void OngetArchiverConfigurationOperationCompleted(object arg) {
        if ((this.getArchiverConfigurationCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getArchiverConfigurationCompletedField(this, new getArchiverConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("getArchiverConfigurationReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ArchiverConfiguration getArchiverConfiguration(string sessionId) {
        // Only the session id is sent. The configuration returned is whatever the server holds for
        // that session.
        object[] results = this.Invoke("getArchiverConfiguration", new object[] {
                    sessionId});
        return ((ArchiverConfiguration)(results[0]));
    }
    
    public System.IAsyncResult BegingetArchiverConfiguration(string sessionId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getArchiverConfiguration", new object[] {
                    sessionId}, callback, asyncState);
    }
    
    public ArchiverConfiguration EndgetArchiverConfiguration(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ArchiverConfiguration)(results[0]));
    }
    
    public void getArchiverConfigurationAsync(string sessionId) {
        this.getArchiverConfigurationAsync(sessionId, null);
    }
    
    public void getArchiverConfigurationAsync(string sessionId, object userState) {
        if ((this.getArchiverConfigurationOperationCompleted == null)) {
            this.getArchiverConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiverConfigurationOperationCompleted);
        }
        this.InvokeAsync("getArchiverConfiguration", new object[] {
                    sessionId}, this.getArchiverConfigurationOperationCompleted, userState);
    }

    private void OngetArchiverCameraConfigurationsOperationCompleted(object arg) {
        if ((this.getArchiverCameraConfigurationsCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getArchiverCameraConfigurationsCompletedField(this, new getArchiverCameraConfigurationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("getArchiverCameraConfigurationsReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ArchiverCameraConfiguration[] getArchiverCameraConfigurations(string sessionId) {
        // The whole array arrives in results[0] and is cast as one value. An empty array and null
        // are both possible outcomes of the cast, and callers should allow for either.
        object[] results = this.Invoke("getArchiverCameraConfigurations", new object[] {
                    sessionId});
        return ((ArchiverCameraConfiguration[])(results[0]));
    }
    
    public System.IAsyncResult BegingetArchiverCameraConfigurations(string sessionId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getArchiverCameraConfigurations", new object[] {
                    sessionId}, callback, asyncState);
    }
    
    public ArchiverCameraConfiguration[] EndgetArchiverCameraConfigurations(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ArchiverCameraConfiguration[])(results[0]));
    }
    
    public void getArchiverCameraConfigurationsAsync(string sessionId) {
        this.getArchiverCameraConfigurationsAsync(sessionId, null);
    }
    
    public void getArchiverCameraConfigurationsAsync(string sessionId, object userState) {
        if ((this.getArchiverCameraConfigurationsOperationCompleted == null)) {
            this.getArchiverCameraConfigurationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiverCameraConfigurationsOperationCompleted);
        }
        this.InvokeAsync("getArchiverCameraConfigurations", new object[] {
                    sessionId}, this.getArchiverCameraConfigurationsOperationCompleted, userState);
    }

    private void OngetArchiverCameraConfigurationOperationCompleted(object arg) {
        if ((this.getArchiverCameraConfigurationCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getArchiverCameraConfigurationCompletedField(this, new getArchiverCameraConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("getArchiverCameraConfigurationReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ArchiverCameraConfiguration getArchiverCameraConfiguration(string sessionId, ServerViqID cameraId) {
        // Asks for the configuration of the single camera given by cameraId, sent second.
        object[] results = this.Invoke("getArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId});
        return ((ArchiverCameraConfiguration)(results[0]));
    }
    
    public System.IAsyncResult BegingetArchiverCameraConfiguration(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId}, callback, asyncState);
    }
    
    public ArchiverCameraConfiguration EndgetArchiverCameraConfiguration(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ArchiverCameraConfiguration)(results[0]));
    }
    
    public void getArchiverCameraConfigurationAsync(string sessionId, ServerViqID cameraId) {
        this.getArchiverCameraConfigurationAsync(sessionId, cameraId, null);
    }
    
    public void getArchiverCameraConfigurationAsync(string sessionId, ServerViqID cameraId, object userState) {
        if ((this.getArchiverCameraConfigurationOperationCompleted == null)) {
            this.getArchiverCameraConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiverCameraConfigurationOperationCompleted);
        }
        this.InvokeAsync("getArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId}, this.getArchiverCameraConfigurationOperationCompleted, userState);
    }

    /// <summary>
    /// Void operations carry no result, so their completion uses the plain AsyncCompletedEventArgs
    /// and invokeArgs.Results is ignored.
    /// </summary>
    private void OndeleteArchiverCameraConfigurationOperationCompleted(object arg) {
        if ((this.deleteArchiverCameraConfigurationCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteArchiverCameraConfigurationCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    /// <summary>
    /// No return attribute, because the method returns nothing to map.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public void deleteArchiverCameraConfiguration(string sessionId, ServerViqID cameraId) {
        // The results array is discarded. A SOAP fault still throws from Invoke.
        this.Invoke("deleteArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId});
    }
    
    public System.IAsyncResult BegindeleteArchiverCameraConfiguration(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId}, callback, asyncState);
    }
    
    /// <summary>
    /// Must still be called for every BegindeleteArchiverCameraConfiguration, both to end the call
    /// and to rethrow any fault, even though nothing is returned.
    /// </summary>
    public void EnddeleteArchiverCameraConfiguration(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    public void deleteArchiverCameraConfigurationAsync(string sessionId, ServerViqID cameraId) {
        this.deleteArchiverCameraConfigurationAsync(sessionId, cameraId, null);
    }
    
    public void deleteArchiverCameraConfigurationAsync(string sessionId, ServerViqID cameraId, object userState) {
        if ((this.deleteArchiverCameraConfigurationOperationCompleted == null)) {
            this.deleteArchiverCameraConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteArchiverCameraConfigurationOperationCompleted);
        }
        this.InvokeAsync("deleteArchiverCameraConfiguration", new object[] {
                    sessionId,
                    cameraId}, this.deleteArchiverCameraConfigurationOperationCompleted, userState);
    }

    private void OngetCamerasOperationCompleted(object arg) {
        if ((this.getCamerasCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getCamerasCompletedField(this, new getCamerasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("getCamerasReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerCamera[] getCameras(string sessionId, ServerViqID[] cameraId) {
        // cameraId is sent as one array parameter. The returned ServerCamera array is cast whole
        // from results[0], and nothing on this side checks that it lines up with the ids sent.
        object[] results = this.Invoke("getCameras", new object[] {
                    sessionId,
                    cameraId});
        return ((ServerCamera[])(results[0]));
    }
    
    /// <summary>
    /// The array reference is placed in the parameter list when the call starts. Changing its
    /// elements before EndgetCameras could change what is serialized if the request is written
    /// later.
    /// </summary>
    public System.IAsyncResult BegingetCameras(string sessionId, ServerViqID[] cameraId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getCameras", new object[] {
                    sessionId,
                    cameraId}, callback, asyncState);
    }
    
    public ServerCamera[] EndgetCameras(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerCamera[])(results[0]));
    }
    
    public void getCamerasAsync(string sessionId, ServerViqID[] cameraId) {
        this.getCamerasAsync(sessionId, cameraId, null);
    }
    
    public void getCamerasAsync(string sessionId, ServerViqID[] cameraId, object userState) {
        if ((this.getCamerasOperationCompleted == null)) {
            this.getCamerasOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCamerasOperationCompleted);
        }
        this.InvokeAsync("getCameras", new object[] {
                    sessionId,
                    cameraId}, this.getCamerasOperationCompleted, userState);
    }

    private void OnlogoffOperationCompleted(object arg) {
        if ((this.logoffCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // logoff returns nothing, so only the error, cancellation flag and user state reach
            // subscribers.
            this.logoffCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public void logoff(string sessionId) {
        // A fault from the server throws here, like any other call. The session id passed in is
        // not cleared on this side in either case.
        this.Invoke("logoff", new object[] {
                    sessionId});
    }
    
    public System.IAsyncResult Beginlogoff(string sessionId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("logoff", new object[] {
                    sessionId}, callback, asyncState);
    }
    
    /// <summary>
    /// Ends the call started by Beginlogoff and rethrows any fault raised during it.
    /// </summary>
    public void Endlogoff(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    public void logoffAsync(string sessionId) {
        this.logoffAsync(sessionId, null);
    }
    
    public void logoffAsync(string sessionId, object userState) {
        if ((this.logoffOperationCompleted == null)) {
            this.logoffOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogoffOperationCompleted);
        }
        this.InvokeAsync("logoff", new object[] {
                    sessionId}, this.logoffOperationCompleted, userState);
    }

    private void OnremoveMessageOperationCompleted(object arg) {
        if ((this.removeMessageCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.removeMessageCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public void removeMessage(string sessionId, ServerViqID cameraId, int messageType) {
        // messageType goes out as a plain int. No range check is made on this side, so any value
        // reaches the server.
        this.Invoke("removeMessage", new object[] {
                    sessionId,
                    cameraId,
                    messageType});
    }
    
    /// <summary>
    /// The int is boxed into the parameter array along with the two references, in the same order
    /// as the synchronous call.
    /// </summary>
    public System.IAsyncResult BeginremoveMessage(string sessionId, ServerViqID cameraId, int messageType, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("removeMessage", new object[] {
                    sessionId,
                    cameraId,
                    messageType}, callback, asyncState);
    }
    
    /// <summary>
    /// Ends the call started by BeginremoveMessage and rethrows any fault raised during it.
    /// </summary>
    public void EndremoveMessage(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    public void removeMessageAsync(string sessionId, ServerViqID cameraId, int messageType) {
        this.removeMessageAsync(sessionId, cameraId, messageType, null);
    }
    
    public void removeMessageAsync(string sessionId, ServerViqID cameraId, int messageType, object userState) {
        if ((this.removeMessageOperationCompleted == null)) {
            this.removeMessageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveMessageOperationCompleted);
        }
        this.InvokeAsync("removeMessage", new object[] {
                    sessionId,
                    cameraId,
                    messageType}, this.removeMessageOperationCompleted, userState);
    }

    private void OnreconnectCameraOperationCompleted(object arg) {
        if ((this.reconnectCameraCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.reconnectCameraCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public void reconnectCamera(string sessionId, ServerViqID cameraId) {
        // Void call. Success is signalled only by the absence of an exception.
        this.Invoke("reconnectCamera", new object[] {
                    sessionId,
                    cameraId});
    }
    
    public System.IAsyncResult BeginreconnectCamera(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("reconnectCamera", new object[] {
                    sessionId,
                    cameraId}, callback, asyncState);
    }
    
    /// <summary>
    /// Ends the call started by BeginreconnectCamera and rethrows any fault raised during it.
    /// </summary>
    public void EndreconnectCamera(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    public void reconnectCameraAsync(string sessionId, ServerViqID cameraId) {
        this.reconnectCameraAsync(sessionId, cameraId, null);
    }
    
    public void reconnectCameraAsync(string sessionId, ServerViqID cameraId, object userState) {
        if ((this.reconnectCameraOperationCompleted == null)) {
            this.reconnectCameraOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreconnectCameraOperationCompleted);
        }
        this.InvokeAsync("reconnectCamera", new object[] {
                    sessionId,
                    cameraId}, this.reconnectCameraOperationCompleted, userState);
    }

    private void OngetAllCameraIdsOperationCompleted(object arg) {
        if ((this.getAllCameraIdsCompletedField != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getAllCameraIdsCompletedField(this, new getAllCameraIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    [return: System.Xml.Serialization.SoapElementAttribute("getAllCameraIdsReturn")]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
    public ServerViqID[] getAllCameraIds(string sessionId) {
        // Only the session id is sent. The full id list returns as one array in results[0].
        object[] results = this.Invoke("getAllCameraIds", new object[] {
                    sessionId});
        return ((ServerViqID[])(results[0]));
    }
    
    public System.IAsyncResult BegingetAllCameraIds(string sessionId, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getAllCameraIds", new object[] {
                    sessionId}, callback, asyncState);
    }
    
    /// <summary>
    /// Ends the call started by BegingetAllCameraIds and casts the whole id array back, so a reply
    /// of any other type throws here.
    /// </summary>
    public ServerViqID[] EndgetAllCameraIds(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ServerViqID[])(results[0]));
    }
    
    public void getAllCameraIdsAsync(string sessionId) {
        this.getAllCameraIdsAsync(sessionId, null);
    }
    
    public void getAllCameraIdsAsync(string sessionId, object userState) {
        if ((this.getAllCameraIdsOperationCompleted == null)) {
            this.getAllCameraIdsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllCameraIdsOperationCompleted);
        }
        this.InvokeAsync("getAllCameraIds", new object[] {
                    sessionId}, this.getAllCameraIdsOperationCompleted, userState);
    }

    /// <summary>
    /// The same completion pattern for getCameraGroups: results go to subscribers on the captured
    /// context, or are dropped when there are none.
    /// </summary>
    private void OngetCameraGroupsOperationCompleted(object arg) {
        if ((this.getCameraGroupsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getCameraGroupsCompleted(this, new getCameraGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
}
}
