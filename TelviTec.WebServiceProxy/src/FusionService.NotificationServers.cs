/*
 * Calls remote SOAP operations that read and change notification servers and recipients keyed by a
 * cameraId, plus stream update and release and schedule listing. Each method packs its arguments
 * into an object array and hands it, with an operation name, to the SoapHttpClientProtocol base
 * class. Operations come in up to three styles. A blocking call returns the first element of the
 * reply array. A Begin/End pair needs End to receive the IAsyncResult from the matching Begin. An
 * event-based ...Async pair reports through a private handler and then the public ...Completed
 * event. Every call passes sessionId first, and each event-based operation keeps one
 * SendOrPostCallback field, created on first use and then reused.
 */
namespace TelviTec.WebServiceProxy
{
    using System.Xml.Serialization;
    using System;

    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;

	public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <summary>
		/// Starts updateStream without blocking and returns the handle that EndupdateStream needs.
		/// The four arguments go in the same positional order as in updateStreamAsync, because
		/// RPC-style SOAP serializes parameters by position, so reordering this array changes what
		/// the service receives.
		/// </summary>
		public System.IAsyncResult BeginupdateStream(string sessionId, ServerViqID cameraId, string url, System.DateTime updateTime, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("updateStream", new object[] {
						sessionId,
						cameraId,
						url,
						updateTime}, callback, asyncState);
		}
		
		/// <summary>
		/// Blocks until the call behind asyncResult finishes, and rethrows any SOAP or transport
		/// failure from it. The reply's first slot is the return value, so a nil reply gives a null
		/// array rather than an empty one.
		/// </summary>
		public ServerPlaylist[] EndupdateStream(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ServerPlaylist[])(results[0]));
		}
		
		/// <summary>
		/// Passing null as userState means the call cannot be singled out later by a userState, for
		/// example when cancelling it.
		/// </summary>
		public void updateStreamAsync(string sessionId, ServerViqID cameraId, string url, System.DateTime updateTime) {
			this.updateStreamAsync(sessionId, cameraId, url, updateTime, null);
		}
		
		/// <summary>
		/// userState travels unchanged to the completion event, so a caller that starts several
		/// updateStream calls can tell their results apart.
		/// </summary>
		public void updateStreamAsync(string sessionId, ServerViqID cameraId, string url, System.DateTime updateTime, object userState) {
			// The delegate is built once and kept in a field, so repeated calls reuse one
			// SendOrPostCallback instead of allocating a new one each time.
			if ((this.updateStreamOperationCompleted == null)) {
				this.updateStreamOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateStreamOperationCompleted);
			}
			// The base class runs the request in the background and posts the completion, through
			// the given callback, to the synchronization context current at this point, so a UI
			// caller gets OnupdateStreamOperationCompleted on its own thread.
			this.InvokeAsync("updateStream", new object[] {
						sessionId,
						cameraId,
						url,
						updateTime}, this.updateStreamOperationCompleted, userState);
		}
		
		/// <summary>
		/// Runs once for each finished updateStreamAsync call. If no handler is attached to updateStreamCompleted, the
		/// outcome is dropped silently, and so is any error.
		/// </summary>
		private void OnupdateStreamOperationCompleted(object arg) {
			// arg is the InvokeCompletedEventArgs the base class built. Its Results, Error,
			// Cancelled and UserState are copied into the typed event args, so a handler must
			// check Error or Cancelled before it relies on the result.
			if ((this.updateStreamCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.updateStreamCompleted(this, new updateStreamCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// RPC-style binding with different request and response namespaces. The service matches
		/// the request element against these, so changing them breaks the call even when the method
		/// name is unchanged.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		public void releaseStream(string sessionId, ServerViqID cameraId, string url) {
			// The reply has no return element, so the result of Invoke is dropped. A SOAP fault or
			// network error still surfaces here as an exception.
			this.Invoke("releaseStream", new object[] {
						sessionId,
						cameraId,
						url});
		}
		
		/// <summary>
		/// Same positional argument order as releaseStream. Nothing is returned to read, but
		/// EndreleaseStream must still be called to learn whether the call failed.
		/// </summary>
		public System.IAsyncResult BeginreleaseStream(string sessionId, ServerViqID cameraId, string url, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("releaseStream", new object[] {
						sessionId,
						cameraId,
						url}, callback, asyncState);
		}
		
		/// <summary>
		/// EndInvoke is kept only for its side effect of waiting and rethrowing any failure of the
		/// call, since the reply carries no value.
		/// </summary>
		public void EndreleaseStream(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <summary>
		/// Forwards with a null userState. Any completion handler then sees null as UserState.
		/// </summary>
		public void releaseStreamAsync(string sessionId, ServerViqID cameraId, string url) {
			this.releaseStreamAsync(sessionId, cameraId, url, null);
		}
		
		/// <summary>
		/// Follows the same lazy delegate setup as the other event-based operations, then starts
		/// the call with three arguments in releaseStream order.
		/// </summary>
		public void releaseStreamAsync(string sessionId, ServerViqID cameraId, string url, object userState) {
			if ((this.releaseStreamOperationCompleted == null)) {
				this.releaseStreamOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreleaseStreamOperationCompleted);
			}
			this.InvokeAsync("releaseStream", new object[] {
						sessionId,
						cameraId,
						url}, this.releaseStreamOperationCompleted, userState);
		}
		
		/// <summary>
		/// Unlike the value-returning operations, the event here carries a plain
		/// AsyncCompletedEventArgs with no Results. When no handler is attached, the outcome,
		/// including any error, is lost.
		/// </summary>
		private void OnreleaseStreamOperationCompleted(object arg) {
			if ((this.releaseStreamCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.releaseStreamCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// The return attribute names the reply element that holds the array, and the deserializer
		/// looks up the result by that name.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		[return: System.Xml.Serialization.SoapElementAttribute("getAllNotificationServersReturn")]
		public ServerNotificationServerConfiguration[] getAllNotificationServers(string sessionId, ServerViqID cameraId) {
			// Arguments are sent by position. sessionId is first and cameraId second, matching the
			// method signature the base class reads through the operation name.
			object[] results = this.Invoke("getAllNotificationServers", new object[] {
						sessionId,
						cameraId});
			// Slot 0 of the reply is the configuration array. A reply with no entries may arrive
			// as null, so callers should check before iterating.
			return ((ServerNotificationServerConfiguration[])(results[0]));
		}
		
		/// <summary>
		/// Asynchronous form of getAllNotificationServers with the same two positional arguments.
		/// The returned handle must go to EndgetAllNotificationServers.
		/// </summary>
		public System.IAsyncResult BegingetAllNotificationServers(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("getAllNotificationServers", new object[] {
						sessionId,
						cameraId}, callback, asyncState);
		}
		
		/// <summary>
		/// Rethrows any failure of the call and otherwise returns reply slot 0 cast to the array
		/// type, in the same way as the blocking method.
		/// </summary>
		public ServerNotificationServerConfiguration[] EndgetAllNotificationServers(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ServerNotificationServerConfiguration[])(results[0]));
		}
		
		/// <summary>
		/// Convenience overload with a null userState.
		/// </summary>
		public void getAllNotificationServersAsync(string sessionId, ServerViqID cameraId) {
			this.getAllNotificationServersAsync(sessionId, cameraId, null);
		}
		
		/// <summary>
		/// userState reappears on getAllNotificationServersCompletedEventArgs, which lets one
		/// handler serve several outstanding calls.
		/// </summary>
		public void getAllNotificationServersAsync(string sessionId, ServerViqID cameraId, object userState) {
			if ((this.getAllNotificationServersOperationCompleted == null)) {
				this.getAllNotificationServersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllNotificationServersOperationCompleted);
			}
			this.InvokeAsync("getAllNotificationServers", new object[] {
						sessionId,
						cameraId}, this.getAllNotificationServersOperationCompleted, userState);
		}
		
		/// <summary>
		/// Wraps Results in the typed args so the handler can read the array. Without a subscriber,
		/// the reply and any error are discarded.
		/// </summary>
		private void OngetAllNotificationServersOperationCompleted(object arg) {
			if ((this.getAllNotificationServersCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getAllNotificationServersCompleted(this, new getAllNotificationServersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// The parameter is named configId here, unlike the cameraId of the list call. It is still
		/// sent as the second positional argument and serialized as a ServerViqID.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		[return: System.Xml.Serialization.SoapElementAttribute("getNotificationServerReturn")]
		public ServerNotificationServerConfiguration getNotificationServer(string sessionId, ServerViqID configId) {
			// Two arguments in signature order, with configId second.
			object[] results = this.Invoke("getNotificationServer", new object[] {
						sessionId,
						configId});
			// A single configuration, not an array. A nil reply element gives null, and a reply of
			// another type throws on the cast.
			return ((ServerNotificationServerConfiguration)(results[0]));
		}
		
		/// <summary>
		/// Non-blocking form of getNotificationServer. Pass the handle to EndgetNotificationServer.
		/// </summary>
		public System.IAsyncResult BegingetNotificationServer(string sessionId, ServerViqID configId, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("getNotificationServer", new object[] {
						sessionId,
						configId}, callback, asyncState);
		}
		
		/// <summary>
		/// Waits for the call, rethrows its failure, and casts reply slot 0 as the blocking method
		/// does.
		/// </summary>
		public ServerNotificationServerConfiguration EndgetNotificationServer(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ServerNotificationServerConfiguration)(results[0]));
		}
		
		/// <summary>
		/// Forwards with a null userState.
		/// </summary>
		public void getNotificationServerAsync(string sessionId, ServerViqID configId) {
			this.getNotificationServerAsync(sessionId, configId, null);
		}
		
		/// <summary>
		/// Creates the completion delegate on first use, then issues the call with sessionId and
		/// configId.
		/// </summary>
		public void getNotificationServerAsync(string sessionId, ServerViqID configId, object userState) {
			if ((this.getNotificationServerOperationCompleted == null)) {
				this.getNotificationServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetNotificationServerOperationCompleted);
			}
			this.InvokeAsync("getNotificationServer", new object[] {
						sessionId,
						configId}, this.getNotificationServerOperationCompleted, userState);
		}
		
		/// <summary>
		/// Copies the outcome into getNotificationServerCompletedEventArgs when a handler is
		/// attached, and otherwise drops it.
		/// </summary>
		private void OngetNotificationServerOperationCompleted(object arg) {
			if ((this.getNotificationServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getNotificationServerCompleted(this, new getNotificationServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// Returns the ServerViqID the service reports for the added entry. cameraId and data
		/// are sent in that order.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		[return: System.Xml.Serialization.SoapElementAttribute("addNotificationServerReturn")]
		public ServerViqID addNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {
			// The same three positional arguments also appear in the Begin and Async forms of this
			// operation, so all three must stay in step.
			object[] results = this.Invoke("addNotificationServer", new object[] {
						sessionId,
						cameraId,
						data});
			// The service's identifier for the new entry is the only value taken from the reply.
			return ((ServerViqID)(results[0]));
		}
		
		/// <summary>
		/// Non-blocking form of addNotificationServer with sessionId, cameraId and data in
		/// signature order.
		/// </summary>
		public System.IAsyncResult BeginaddNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("addNotificationServer", new object[] {
						sessionId,
						cameraId,
						data}, callback, asyncState);
		}
		
		/// <summary>
		/// Rethrows any failure, and otherwise returns the new entry's ServerViqID from reply slot
		/// 0.
		/// </summary>
		public ServerViqID EndaddNotificationServer(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ServerViqID)(results[0]));
		}
		
		/// <summary>
		/// Forwards with a null userState.
		/// </summary>
		public void addNotificationServerAsync(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {
			this.addNotificationServerAsync(sessionId, cameraId, data, null);
		}
		
		/// <summary>
		/// Lazily creates the completion delegate, then sends the same three arguments as
		/// addNotificationServer.
		/// </summary>
		public void addNotificationServerAsync(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data, object userState) {
			if ((this.addNotificationServerOperationCompleted == null)) {
				this.addNotificationServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddNotificationServerOperationCompleted);
			}
			this.InvokeAsync("addNotificationServer", new object[] {
						sessionId,
						cameraId,
						data}, this.addNotificationServerOperationCompleted, userState);
		}
		
		/// <summary>
		/// Hands Results to addNotificationServerCompletedEventArgs, so a subscriber can read the
		/// new identifier once Error is null.
		/// </summary>
		private void OnaddNotificationServerOperationCompleted(object arg) {
			if ((this.addNotificationServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.addNotificationServerCompleted(this, new addNotificationServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// The entry to change is selected by recipientId rather than a cameraId, and data carries
		/// the new settings. Both are sent by position after sessionId.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		[return: System.Xml.Serialization.SoapElementAttribute("updateNotificationServerReturn")]
		public ServerViqID updateNotificationServer(string sessionId, ServerViqID recipientId, ServerNotificationServerConfigurationData data) {
			// Three arguments in signature order, with recipientId in second place.
			object[] results = this.Invoke("updateNotificationServer", new object[] {
						sessionId,
						recipientId,
						data});
			// Returns whatever ServerViqID the reply holds. The shown code does not compare it
			// with recipientId.
			return ((ServerViqID)(results[0]));
		}
		
		/// <summary>
		/// Non-blocking form of updateNotificationServer. Its argument order must match the
		/// blocking method.
		/// </summary>
		public System.IAsyncResult BeginupdateNotificationServer(string sessionId, ServerViqID recipientId, ServerNotificationServerConfigurationData data, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("updateNotificationServer", new object[] {
						sessionId,
						recipientId,
						data}, callback, asyncState);
		}
		
		/// <summary>
		/// Rethrows any failure of the update, and otherwise casts reply slot 0 to ServerViqID.
		/// </summary>
		public ServerViqID EndupdateNotificationServer(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ServerViqID)(results[0]));
		}
		
		/// <summary>
		/// Forwards with a null userState.
		/// </summary>
		public void updateNotificationServerAsync(string sessionId, ServerViqID recipientId, ServerNotificationServerConfigurationData data) {
			this.updateNotificationServerAsync(sessionId, recipientId, data, null);
		}
		
		/// <summary>
		/// Lazily creates the delegate and then sends sessionId, recipientId and data.
		/// </summary>
		public void updateNotificationServerAsync(string sessionId, ServerViqID recipientId, ServerNotificationServerConfigurationData data, object userState) {
			if ((this.updateNotificationServerOperationCompleted == null)) {
				this.updateNotificationServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateNotificationServerOperationCompleted);
			}
			this.InvokeAsync("updateNotificationServer", new object[] {
						sessionId,
						recipientId,
						data}, this.updateNotificationServerOperationCompleted, userState);
		}
		
		/// <summary>
		/// Typed event args carry the returned ServerViqID to the subscriber, and nothing is raised
		/// when there is none.
		/// </summary>
		private void OnupdateNotificationServerOperationCompleted(object arg) {
			if ((this.updateNotificationServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.updateNotificationServerCompleted(this, new updateNotificationServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// Deletes by recipientId. The reply has no return element, so success is known only from
		/// the absence of an exception.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		public void deleteNotificationServer(string sessionId, ServerViqID recipientId) {
			// The Invoke result is ignored, and failures still throw from this call.
			this.Invoke("deleteNotificationServer", new object[] {
						sessionId,
						recipientId});
		}
		
		/// <summary>
		/// Non-blocking delete. EnddeleteNotificationServer must be called to see any failure.
		/// </summary>
		public System.IAsyncResult BegindeleteNotificationServer(string sessionId, ServerViqID recipientId, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("deleteNotificationServer", new object[] {
						sessionId,
						recipientId}, callback, asyncState);
		}
		
		/// <summary>
		/// Present only to wait for the call and rethrow its error.
		/// </summary>
		public void EnddeleteNotificationServer(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <summary>
		/// Forwards with a null userState.
		/// </summary>
		public void deleteNotificationServerAsync(string sessionId, ServerViqID recipientId) {
			this.deleteNotificationServerAsync(sessionId, recipientId, null);
		}
		
		/// <summary>
		/// Lazily creates the delegate, then sends sessionId and recipientId.
		/// </summary>
		public void deleteNotificationServerAsync(string sessionId, ServerViqID recipientId, object userState) {
			if ((this.deleteNotificationServerOperationCompleted == null)) {
				this.deleteNotificationServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteNotificationServerOperationCompleted);
			}
			this.InvokeAsync("deleteNotificationServer", new object[] {
						sessionId,
						recipientId}, this.deleteNotificationServerOperationCompleted, userState);
		}
		
		/// <summary>
		/// A plain AsyncCompletedEventArgs is raised because the delete returns no value.
		/// </summary>
		private void OndeleteNotificationServerOperationCompleted(object arg) {
			if ((this.deleteNotificationServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.deleteNotificationServerCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <summary>
		/// Sends a camera and unsaved configuration data without storing anything here. A failing
		/// test shows up only as an exception, since nothing is returned.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
		public void testNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {
			// Three arguments by position, matching addNotificationServer's shape, so the same
			// data object can be tested before it is added.
			this.Invoke("testNotificationServer", new object[] {
						sessionId,
						cameraId,
						data});
		}
		
		/// <summary>
		/// Non-blocking test call. The outcome is learned from EndtestNotificationServer.
		/// </summary>
		public System.IAsyncResult BegintestNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("testNotificationServer", new object[] {
						sessionId,
						cameraId,
						data}, callback, asyncState);
		}
		
		/// <summary>
		/// Rethrows the test's failure, if any.
		/// </summary>
		public void EndtestNotificationServer(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <summary>
		/// Forwards with a null userState.
		/// </summary>
		public void testNotificationServerAsync(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {
			this.testNotificationServerAsync(sessionId, cameraId, data, null);
		}
		
		/// <summary>
		/// Lazily creates the delegate and sends the three test arguments.
		/// </summary>
		public void testNotificationServerAsync(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data, object userState) {
			if ((this.testNotificationServerOperationCompleted == null)) {
				this.testNotificationServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OntestNotificationServerOperationCompleted);
			}
			this.InvokeAsync("testNotificationServer", new object[] {
						sessionId,
						cameraId,
						data}, this.testNotificationServerOperationCompleted, userState);
		}
		
		/// <summary>
		/// Error on the raised args is the only sign that the test failed.
		/// </summary>
		private void OntestNotificationServerOperationCompleted(object arg) {
			if ((this.testNotificationServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.testNotificationServerCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

        /// <summary>
        /// Recipients are listed per cameraId, and the reply element holding the array is named by
        /// the return attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllRecipientsReturn")]
        public ServerRecipient[] getAllRecipients(string sessionId, ServerViqID cameraId)
        {
            // Two positional arguments, sessionId then cameraId.
            object[] results = this.Invoke("getAllRecipients", new object[] {
                        sessionId,
                        cameraId});
            // Reply slot 0 cast to a ServerRecipient array. It may be null when the service sends
            // nil.
            return ((ServerRecipient[])(results[0]));
        }

        /// <summary>
        /// Non-blocking form of getAllRecipients. Pass the handle to EndgetAllRecipients.
        /// </summary>
        public System.IAsyncResult BegingetAllRecipients(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("getAllRecipients", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }

        /// <summary>
        /// Waits, rethrows any failure, and casts reply slot 0 as the blocking method does.
        /// </summary>
        public ServerRecipient[] EndgetAllRecipients(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerRecipient[])(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void getAllRecipientsAsync(string sessionId, ServerViqID cameraId)
        {
            this.getAllRecipientsAsync(sessionId, cameraId, null);
        }

        /// <summary>
        /// userState comes back on getAllRecipientsCompletedEventArgs for matching replies to
        /// requests.
        /// </summary>
        public void getAllRecipientsAsync(string sessionId, ServerViqID cameraId, object userState)
        {
            // The delegate is created only on the first event-based call and then kept.
            if ((this.getAllRecipientsOperationCompleted == null))
            {
                this.getAllRecipientsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllRecipientsOperationCompleted);
            }
            this.InvokeAsync("getAllRecipients", new object[] {
                        sessionId,
                        cameraId}, this.getAllRecipientsOperationCompleted, userState);
        }

        /// <summary>
        /// Raises getAllRecipientsCompleted with the results when subscribed, and otherwise
        /// discards them.
        /// </summary>
        private void OngetAllRecipientsOperationCompleted(object arg)
        {
            if ((this.getAllRecipientsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllRecipientsCompleted(this, new getAllRecipientsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Returns the ServerViqID the service reports for the added recipient.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addRecipientReturn")]
        public ServerViqID addRecipient(string sessionId, ServerViqID cameraId, ServerRecipientData data)
        {
            object[] results = this.Invoke("addRecipient", new object[] {
                        sessionId,
                        cameraId,
                        data});
            // The cast assumes the first result slot holds a ServerViqID or null. Any other
            // type throws InvalidCastException here.
            return ((ServerViqID)(results[0]));
        }

        /// <summary>
        /// Non-blocking form of addRecipient. The argument order must stay sessionId, cameraId,
        /// data.
        /// </summary>
        public System.IAsyncResult BeginaddRecipient(string sessionId, ServerViqID cameraId, ServerRecipientData data, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("addRecipient", new object[] {
                        sessionId,
                        cameraId,
                        data}, callback, asyncState);
        }

        /// <summary>
        /// Rethrows any failure, and otherwise returns the new recipient's ServerViqID.
        /// </summary>
        public ServerViqID EndaddRecipient(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void addRecipientAsync(string sessionId, ServerViqID cameraId, ServerRecipientData data)
        {
            this.addRecipientAsync(sessionId, cameraId, data, null);
        }

        /// <summary>
        /// Lazily creates the delegate, then sends the three addRecipient arguments.
        /// </summary>
        public void addRecipientAsync(string sessionId, ServerViqID cameraId, ServerRecipientData data, object userState)
        {
            if ((this.addRecipientOperationCompleted == null))
            {
                this.addRecipientOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddRecipientOperationCompleted);
            }
            this.InvokeAsync("addRecipient", new object[] {
                        sessionId,
                        cameraId,
                        data}, this.addRecipientOperationCompleted, userState);
        }

        /// <summary>
        /// Typed args expose the new identifier to the handler once Error is null.
        /// </summary>
        private void OnaddRecipientOperationCompleted(object arg)
        {
            if ((this.addRecipientCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addRecipientCompleted(this, new addRecipientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Looks up a single recipient by recipientId. Sending a cameraId here would be taken as a
        /// recipient identifier, because only position matters.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecipientReturn")]
        public ServerRecipient getRecipient(string sessionId, ServerViqID recipientId)
        {
            // sessionId first, recipientId second.
            object[] results = this.Invoke("getRecipient", new object[] {
                        sessionId,
                        recipientId});
            // A nil reply gives null, which a caller must handle before reading any fields.
            return ((ServerRecipient)(results[0]));
        }

        /// <summary>
        /// Non-blocking form of getRecipient.
        /// </summary>
        public System.IAsyncResult BegingetRecipient(string sessionId, ServerViqID recipientId, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("getRecipient", new object[] {
                        sessionId,
                        recipientId}, callback, asyncState);
        }

        /// <summary>
        /// Rethrows any failure, and otherwise casts reply slot 0 to ServerRecipient.
        /// </summary>
        public ServerRecipient EndgetRecipient(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerRecipient)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void getRecipientAsync(string sessionId, ServerViqID recipientId)
        {
            this.getRecipientAsync(sessionId, recipientId, null);
        }

        /// <summary>
        /// Lazily creates the delegate, then sends sessionId and recipientId.
        /// </summary>
        public void getRecipientAsync(string sessionId, ServerViqID recipientId, object userState)
        {
            if ((this.getRecipientOperationCompleted == null))
            {
                this.getRecipientOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecipientOperationCompleted);
            }
            this.InvokeAsync("getRecipient", new object[] {
                        sessionId,
                        recipientId}, this.getRecipientOperationCompleted, userState);
        }

        /// <summary>
        /// Passes Results on through getRecipientCompletedEventArgs when a handler exists.
        /// </summary>
        private void OngetRecipientOperationCompleted(object arg)
        {
            if ((this.getRecipientCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRecipientCompleted(this, new getRecipientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Replaces a recipient's data, selected by recipientId, and returns a ServerViqID taken
        /// from the reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateRecipientReturn")]
        public ServerViqID updateRecipient(string sessionId, ServerViqID recipientId, ServerRecipientData data)
        {
            // Three positional arguments. Swapping recipientId and data would send values of the
            // wrong type in each slot.
            object[] results = this.Invoke("updateRecipient", new object[] {
                        sessionId,
                        recipientId,
                        data});
            return ((ServerViqID)(results[0]));
        }

        /// <summary>
        /// Non-blocking form of updateRecipient with the same argument order.
        /// </summary>
        public System.IAsyncResult BeginupdateRecipient(string sessionId, ServerViqID recipientId, ServerRecipientData data, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("updateRecipient", new object[] {
                        sessionId,
                        recipientId,
                        data}, callback, asyncState);
        }

        /// <summary>
        /// Rethrows any failure, and otherwise returns the ServerViqID from reply slot 0.
        /// </summary>
        public ServerViqID EndupdateRecipient(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void updateRecipientAsync(string sessionId, ServerViqID recipientId, ServerRecipientData data)
        {
            this.updateRecipientAsync(sessionId, recipientId, data, null);
        }

        /// <summary>
        /// Lazily creates the delegate, then sends sessionId, recipientId and data.
        /// </summary>
        public void updateRecipientAsync(string sessionId, ServerViqID recipientId, ServerRecipientData data, object userState)
        {
            if ((this.updateRecipientOperationCompleted == null))
            {
                this.updateRecipientOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateRecipientOperationCompleted);
            }
            this.InvokeAsync("updateRecipient", new object[] {
                        sessionId,
                        recipientId,
                        data}, this.updateRecipientOperationCompleted, userState);
        }

        /// <summary>
        /// Typed args carry the returned identifier to the subscriber.
        /// </summary>
        private void OnupdateRecipientOperationCompleted(object arg)
        {
            if ((this.updateRecipientCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateRecipientCompleted(this, new updateRecipientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Removes a recipient by recipientId. No value comes back, so any error arrives only as an
        /// exception.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteRecipient(string sessionId, ServerViqID recipientId)
        {
            // The Invoke result is ignored because the reply has no return element.
            this.Invoke("deleteRecipient", new object[] {
                        sessionId,
                        recipientId});
        }

        /// <summary>
        /// Non-blocking delete. EnddeleteRecipient reports any failure.
        /// </summary>
        public System.IAsyncResult BegindeleteRecipient(string sessionId, ServerViqID recipientId, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("deleteRecipient", new object[] {
                        sessionId,
                        recipientId}, callback, asyncState);
        }

        /// <summary>
        /// Waits for the delete and rethrows its error.
        /// </summary>
        public void EnddeleteRecipient(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void deleteRecipientAsync(string sessionId, ServerViqID recipientId)
        {
            this.deleteRecipientAsync(sessionId, recipientId, null);
        }

        /// <summary>
        /// Lazily creates the delegate, then sends sessionId and recipientId.
        /// </summary>
        public void deleteRecipientAsync(string sessionId, ServerViqID recipientId, object userState)
        {
            if ((this.deleteRecipientOperationCompleted == null))
            {
                this.deleteRecipientOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteRecipientOperationCompleted);
            }
            this.InvokeAsync("deleteRecipient", new object[] {
                        sessionId,
                        recipientId}, this.deleteRecipientOperationCompleted, userState);
        }

        /// <summary>
        /// Raises a plain AsyncCompletedEventArgs because the delete returns nothing.
        /// </summary>
        private void OndeleteRecipientOperationCompleted(object arg)
        {
            if ((this.deleteRecipientCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteRecipientCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends a message using recipient data that need not be stored, tied to cameraId. Only an
        /// exception tells the caller it failed.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        public void sendTestMessage(string sessionId, ServerViqID cameraId, ServerRecipientData data)
        {
            // Same argument shape as addRecipient, so one ServerRecipientData can be tried before
            // it is saved.
            this.Invoke("sendTestMessage", new object[] {
                        sessionId,
                        cameraId,
                        data});
        }

        /// <summary>
        /// Non-blocking form of sendTestMessage.
        /// </summary>
        public System.IAsyncResult BeginsendTestMessage(string sessionId, ServerViqID cameraId, ServerRecipientData data, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("sendTestMessage", new object[] {
                        sessionId,
                        cameraId,
                        data}, callback, asyncState);
        }

        /// <summary>
        /// Rethrows the failure of the test message, if any.
        /// </summary>
        public void EndsendTestMessage(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void sendTestMessageAsync(string sessionId, ServerViqID cameraId, ServerRecipientData data)
        {
            this.sendTestMessageAsync(sessionId, cameraId, data, null);
        }

        /// <summary>
        /// Lazily creates the delegate, then sends the three arguments.
        /// </summary>
        public void sendTestMessageAsync(string sessionId, ServerViqID cameraId, ServerRecipientData data, object userState)
        {
            if ((this.sendTestMessageOperationCompleted == null))
            {
                this.sendTestMessageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendTestMessageOperationCompleted);
            }
            this.InvokeAsync("sendTestMessage", new object[] {
                        sessionId,
                        cameraId,
                        data}, this.sendTestMessageOperationCompleted, userState);
        }

        /// <summary>
        /// Error on the event args is the only failure signal for the event-based form.
        /// </summary>
        private void OnsendTestMessageOperationCompleted(object arg)
        {
            if ((this.sendTestMessageCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendTestMessageCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Lists schedules per cameraId, with the reply element named by the return attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://service.server.fusion.telvitec.com", ResponseNamespace = "http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllSchedulesReturn")]
        public ServerSchedule[] getAllSchedules(string sessionId, ServerViqID cameraId)
        {
            // Two positional arguments, sessionId then cameraId.
            object[] results = this.Invoke("getAllSchedules", new object[] {
                        sessionId,
                        cameraId});
            // Reply slot 0 cast to a ServerSchedule array, which may be null when the service
            // sends nil.
            return ((ServerSchedule[])(results[0]));
        }
    }
}
