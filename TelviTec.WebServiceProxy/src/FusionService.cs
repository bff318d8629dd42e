/*
 * Holds the completion events of a SOAP client proxy: each public event lets callers subscribe to
 * and unsubscribe from the notice that one asynchronous web-service call has finished. Every add
 * and remove accessor passes its own delegate backing field by reference to one of two shared
 * generic helpers. The helpers apply a lock-free compare-and-swap loop, so handlers attached or
 * detached from several threads at once are neither lost nor restored. Each event keeps an
 * invocation list of its own, and no accessor touches another event's field.
 */
using System;
namespace TelviTec.WebServiceProxy {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Adds value to the delegate in handlerField without a lock. Delegate.Combine builds a new
        /// delegate and leaves the stored one untouched, so the only shared write is the
        /// CompareExchange, which succeeds only while the field still holds what was read. T is
        /// constrained to class rather than Delegate, so each cast goes through object. A T that is
        /// not a delegate type fails at run time with InvalidCastException.
        /// </summary>
        private static void CombineHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                // A null previous gives back value alone and a null value gives back previous, so
                // the first subscription and a null subscription need no special case.
                T updated = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                // CompareExchange returns the field's value before the swap. If another thread
                // changed the field since it was read, that value differs from previous, nothing
                // is written and the loop tries again with it. For example, with A stored, this
                // thread builds A+B while another stores A+C; the call returns A+C, and the retry
                // stores A+C+B.
                current = System.Threading.Interlocked.CompareExchange(ref handlerField, updated, previous);
            } while (current != previous);
        }
        
        /// <summary>
        /// Mirrors CombineHandler, using Delegate.Remove. Remove drops the last occurrence of
        /// value's invocation list. If value is absent it returns previous unchanged, so the swap
        /// stores the same reference and the loop ends. Removing the only handler yields null and
        /// empties the event.
        /// </summary>
        private static void RemoveHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                // Subscribing the same handler twice leaves two entries, and each removal takes
                // out only one of them.
                T updated = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                // The loop test compares references, because T is a class-constrained generic, so
                // a different delegate with an equal invocation list still counts as a change and
                // forces a retry.
                current = System.Threading.Interlocked.CompareExchange(ref handlerField, updated, previous);
            } while (current != previous);
        }
        
        /// <remarks/>
        public event addCameraGroupCompletedEventHandler addCameraGroupCompleted {
            // The field is passed by ref so the helper can swap in the new delegate atomically; a
            // copy would make the update invisible to readers of the event.
            add { CombineHandler(ref addCameraGroupCompletedField, value); }
            remove { RemoveHandler(ref addCameraGroupCompletedField, value); }
        }
        
        /// <remarks/>
        public event moveCameraCompletedEventHandler moveCameraCompleted {
            add { CombineHandler(ref moveCameraCompletedField, value); }
            remove { RemoveHandler(ref moveCameraCompletedField, value); }
        }
        
        /// <remarks/>
        public event moveCameraGroupCompletedEventHandler moveCameraGroupCompleted {
            add { CombineHandler(ref moveCameraGroupCompletedField, value); }
            remove { RemoveHandler(ref moveCameraGroupCompletedField, value); }
        }
        
        /// <remarks/>
        public event updateCameraGroupCompletedEventHandler updateCameraGroupCompleted {
            add { CombineHandler(ref updateCameraGroupCompletedField, value); }
            remove { RemoveHandler(ref updateCameraGroupCompletedField, value); }
        }
        
        /// <remarks/>
        public event getArchiverConfigurationCompletedEventHandler getArchiverConfigurationCompleted {
            // Like the other accessors, this one does no locking of its own; thread safety for
            // attaching and detaching rests wholly on the helpers' compare-and-swap loops.
            add { CombineHandler(ref getArchiverConfigurationCompletedField, value); }
            remove { RemoveHandler(ref getArchiverConfigurationCompletedField, value); }
        }
        
        /// <remarks/>
        public event getArchiverCameraConfigurationsCompletedEventHandler getArchiverCameraConfigurationsCompleted {
            add { CombineHandler(ref getArchiverCameraConfigurationsCompletedField, value); }
            remove { RemoveHandler(ref getArchiverCameraConfigurationsCompletedField, value); }
        }
        
        /// <remarks/>
        public event getArchiverCameraConfigurationCompletedEventHandler getArchiverCameraConfigurationCompleted {
            add { CombineHandler(ref getArchiverCameraConfigurationCompletedField, value); }
            remove { RemoveHandler(ref getArchiverCameraConfigurationCompletedField, value); }
        }
        
        /// <remarks/>
        public event deleteArchiverCameraConfigurationCompletedEventHandler deleteArchiverCameraConfigurationCompleted {
            add { CombineHandler(ref deleteArchiverCameraConfigurationCompletedField, value); }
            remove { RemoveHandler(ref deleteArchiverCameraConfigurationCompletedField, value); }
        }
        
        /// <remarks/>
        public event getCamerasCompletedEventHandler getCamerasCompleted {
            add { CombineHandler(ref getCamerasCompletedField, value); }
            remove { RemoveHandler(ref getCamerasCompletedField, value); }
        }
        
        /// <remarks/>
        public event logoffCompletedEventHandler logoffCompleted {
            add { CombineHandler(ref logoffCompletedField, value); }
            remove { RemoveHandler(ref logoffCompletedField, value); }
        }
        
        /// <remarks/>
        public event removeMessageCompletedEventHandler removeMessageCompleted {
            add { CombineHandler(ref removeMessageCompletedField, value); }
            remove { RemoveHandler(ref removeMessageCompletedField, value); }
        }
        
        /// <remarks/>
        public event reconnectCameraCompletedEventHandler reconnectCameraCompleted {
            add { CombineHandler(ref reconnectCameraCompletedField, value); }
            remove { RemoveHandler(ref reconnectCameraCompletedField, value); }
        }
        
        /// <remarks/>
        public event getAllCameraIdsCompletedEventHandler getAllCameraIdsCompleted {
            add { CombineHandler(ref getAllCameraIdsCompletedField, value); }
            remove { RemoveHandler(ref getAllCameraIdsCompletedField, value); }
        }
        
        /// <remarks/>
        public event acknowledgeIncidentCompletedEventHandler acknowledgeIncidentCompleted {
            // The singular and plural acknowledge events use separate fields, so a handler on one
            // is never invoked for the other's completion.
            add { CombineHandler(ref acknowledgeIncidentCompletedField, value); }
            remove { RemoveHandler(ref acknowledgeIncidentCompletedField, value); }
        }
        
        /// <remarks/>
        public event acknowledgeIncidentsCompletedEventHandler acknowledgeIncidentsCompleted {
            add { CombineHandler(ref acknowledgeIncidentsCompletedField, value); }
            remove { RemoveHandler(ref acknowledgeIncidentsCompletedField, value); }
        }
        
        /// <remarks/>
        public event importCameraCompletedEventHandler importCameraCompleted {
            add { CombineHandler(ref importCameraCompletedField, value); }
            remove { RemoveHandler(ref importCameraCompletedField, value); }
        }
        
        /// <remarks/>
        public event addCameraCompletedEventHandler addCameraCompleted {
            add { CombineHandler(ref addCameraCompletedField, value); }
            remove { RemoveHandler(ref addCameraCompletedField, value); }
        }
        
        /// <remarks/>
        public event updateCameraConnectionCompletedEventHandler updateCameraConnectionCompleted {
            add { CombineHandler(ref updateCameraConnectionCompletedField, value); }
            remove { RemoveHandler(ref updateCameraConnectionCompletedField, value); }
        }
        
        /// <remarks/>
        public event addLoiCompletedEventHandler addLoiCompleted {
            add { CombineHandler(ref addLoiCompletedField, value); }
            remove { RemoveHandler(ref addLoiCompletedField, value); }
        }
        
        /// <remarks/>
        public event addRoiCompletedEventHandler addRoiCompleted {
            add { CombineHandler(ref addRoiCompletedField, value); }
            remove { RemoveHandler(ref addRoiCompletedField, value); }
        }
        
        /// <remarks/>
        public event addRuleCompletedEventHandler addRuleCompleted {
            add { CombineHandler(ref addRuleCompletedField, value); }
            remove { RemoveHandler(ref addRuleCompletedField, value); }
        }
        
        /// <remarks/>
        public event sendNotificationCompletedEventHandler sendNotificationCompleted {
            add { CombineHandler(ref sendNotificationCompletedField, value); }
            remove { RemoveHandler(ref sendNotificationCompletedField, value); }
        }
        
        /// <remarks/>
        public event deleteLoiCompletedEventHandler deleteLoiCompleted {
            add { CombineHandler(ref deleteLoiCompletedField, value); }
            remove { RemoveHandler(ref deleteLoiCompletedField, value); }
        }
        
        /// <remarks/>
        public event deleteRoiCompletedEventHandler deleteRoiCompleted {
            add { CombineHandler(ref deleteRoiCompletedField, value); }
            remove { RemoveHandler(ref deleteRoiCompletedField, value); }
        }
        
        /// <remarks/>
        public event deleteRuleCompletedEventHandler deleteRuleCompleted {
            add { CombineHandler(ref deleteRuleCompletedField, value); }
            remove { RemoveHandler(ref deleteRuleCompletedField, value); }
        }
        
        /// <remarks/>
        public event getActiveCameraIncidentsCompletedEventHandler getActiveCameraIncidentsCompleted {
            add { CombineHandler(ref getActiveCameraIncidentsCompletedField, value); }
            remove { RemoveHandler(ref getActiveCameraIncidentsCompletedField, value); }
        }
        
        /// <remarks/>
        public event getActiveIncidentsCompletedEventHandler getActiveIncidentsCompleted {
            add { CombineHandler(ref getActiveIncidentsCompletedField, value); }
            remove { RemoveHandler(ref getActiveIncidentsCompletedField, value); }
        }
        
        /// <remarks/>
        public event getAllRulesCompletedEventHandler getAllRulesCompleted {
            // Detaching a handler that was never attached here leaves getAllRulesCompletedField as
            // it was and raises no error.
            add { CombineHandler(ref getAllRulesCompletedField, value); }
            remove { RemoveHandler(ref getAllRulesCompletedField, value); }
        }
    }
}
