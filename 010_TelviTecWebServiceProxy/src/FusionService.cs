using System;
namespace TelviTec.WebServiceProxy {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Adds a handler without taking a lock. Delegates are immutable, so Delegate.Combine
        /// builds a new list, and the field is replaced only if no other thread changed it since it
        /// was read. Otherwise the loop retries with the newer list. A null field simply becomes
        /// the added handler, and adding null leaves the list unchanged. Adding the same handler
        /// twice makes it run twice.
        /// </summary>
        private static void CombineHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                // The casts go through object because the constraint only guarantees a reference
                // type. A T that is not a delegate type fails here with an InvalidCastException.
                T updated = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                // CompareExchange returns what the field held before the call, so a result equal
                // to previous means this thread's list was stored. The loop test uses != on a
                // class-constrained T, which compares references rather than delegate contents. A
                // list with the same handlers stored by another thread therefore still forces a
                // retry.
                current = System.Threading.Interlocked.CompareExchange(ref handlerField, updated, previous);
            } while (current != previous);
        }
        
        /// <summary>
        /// Removes a handler with the same retry loop as CombineHandler. Delegate.Remove drops the
        /// last occurrence of value's invocation list. A handler that was never added leaves the
        /// field unchanged, and removing the only handler sets the field to null.
        /// </summary>
        private static void RemoveHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                T updated = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                current = System.Threading.Interlocked.CompareExchange(ref handlerField, updated, previous);
            } while (current != previous);
        }
        
        /// <remarks/>
        public event addCameraGroupCompletedEventHandler addCameraGroupCompleted {
            // Every event accessor below goes through these helpers, so concurrent subscribe and
            // unsubscribe calls on the same event cannot overwrite each other's change.
            add { CombineHandler(ref k, value); }
            remove { RemoveHandler(ref k, value); }
        }
        
        /// <remarks/>
        public event moveCameraCompletedEventHandler moveCameraCompleted {
            add { CombineHandler(ref l, value); }
            remove { RemoveHandler(ref l, value); }
        }
        
        /// <remarks/>
        public event moveCameraGroupCompletedEventHandler moveCameraGroupCompleted {
            add { CombineHandler(ref m, value); }
            remove { RemoveHandler(ref m, value); }
        }
        
        /// <remarks/>
        public event updateCameraGroupCompletedEventHandler updateCameraGroupCompleted {
            add { CombineHandler(ref n, value); }
            remove { RemoveHandler(ref n, value); }
        }
        
        /// <remarks/>
        public event getArchiverConfigurationCompletedEventHandler getArchiverConfigurationCompleted {
            add { CombineHandler(ref o, value); }
            remove { RemoveHandler(ref o, value); }
        }
        
        /// <remarks/>
        public event getArchiverCameraConfigurationsCompletedEventHandler getArchiverCameraConfigurationsCompleted {
            add { CombineHandler(ref p, value); }
            remove { RemoveHandler(ref p, value); }
        }
        
        /// <remarks/>
        public event getArchiverCameraConfigurationCompletedEventHandler getArchiverCameraConfigurationCompleted {
            add { CombineHandler(ref q, value); }
            remove { RemoveHandler(ref q, value); }
        }
        
        /// <remarks/>
        public event deleteArchiverCameraConfigurationCompletedEventHandler deleteArchiverCameraConfigurationCompleted {
            add { CombineHandler(ref r, value); }
            remove { RemoveHandler(ref r, value); }
        }
        
        /// <remarks/>
        public event getCamerasCompletedEventHandler getCamerasCompleted {
            add { CombineHandler(ref s, value); }
            remove { RemoveHandler(ref s, value); }
        }
        
        /// <remarks/>
        public event logoffCompletedEventHandler logoffCompleted {
            add { CombineHandler(ref t, value); }
            remove { RemoveHandler(ref t, value); }
        }
        
        /// <remarks/>
        public event removeMessageCompletedEventHandler removeMessageCompleted {
            add { CombineHandler(ref u, value); }
            remove { RemoveHandler(ref u, value); }
        }
        
        /// <remarks/>
        public event reconnectCameraCompletedEventHandler reconnectCameraCompleted {
            add { CombineHandler(ref v, value); }
            remove { RemoveHandler(ref v, value); }
        }
        
        /// <remarks/>
        public event getAllCameraIdsCompletedEventHandler getAllCameraIdsCompleted {
            add { CombineHandler(ref w, value); }
            remove { RemoveHandler(ref w, value); }
        }
        
        /// <remarks/>
        public event acknowledgeIncidentCompletedEventHandler acknowledgeIncidentCompleted {
            add { CombineHandler(ref z, value); }
            remove { RemoveHandler(ref z, value); }
        }
        
        /// <remarks/>
        public event acknowledgeIncidentsCompletedEventHandler acknowledgeIncidentsCompleted {
            add { CombineHandler(ref aa, value); }
            remove { RemoveHandler(ref aa, value); }
        }
        
        /// <remarks/>
        public event importCameraCompletedEventHandler importCameraCompleted {
            add { CombineHandler(ref ab, value); }
            remove { RemoveHandler(ref ab, value); }
        }
        
        /// <remarks/>
        public event addCameraCompletedEventHandler addCameraCompleted {
            add { CombineHandler(ref ac, value); }
            remove { RemoveHandler(ref ac, value); }
        }
        
        /// <remarks/>
        public event updateCameraConnectionCompletedEventHandler updateCameraConnectionCompleted {
            add { CombineHandler(ref ad, value); }
            remove { RemoveHandler(ref ad, value); }
        }
        
        /// <remarks/>
        public event addLoiCompletedEventHandler addLoiCompleted {
            add { CombineHandler(ref ae, value); }
            remove { RemoveHandler(ref ae, value); }
        }
        
        /// <remarks/>
        public event addRoiCompletedEventHandler addRoiCompleted {
            add { CombineHandler(ref af, value); }
            remove { RemoveHandler(ref af, value); }
        }
        
        /// <remarks/>
        public event addRuleCompletedEventHandler addRuleCompleted {
            add { CombineHandler(ref ag, value); }
            remove { RemoveHandler(ref ag, value); }
        }
        
        /// <remarks/>
        public event sendNotificationCompletedEventHandler sendNotificationCompleted {
            add { CombineHandler(ref ah, value); }
            remove { RemoveHandler(ref ah, value); }
        }
        
        /// <remarks/>
        public event deleteLoiCompletedEventHandler deleteLoiCompleted {
            add { CombineHandler(ref ai, value); }
            remove { RemoveHandler(ref ai, value); }
        }
        
        /// <remarks/>
        public event deleteRoiCompletedEventHandler deleteRoiCompleted {
            add { CombineHandler(ref aj, value); }
            remove { RemoveHandler(ref aj, value); }
        }
        
        /// <remarks/>
        public event deleteRuleCompletedEventHandler deleteRuleCompleted {
            add { CombineHandler(ref ak, value); }
            remove { RemoveHandler(ref ak, value); }
        }
        
        /// <remarks/>
        public event getActiveCameraIncidentsCompletedEventHandler getActiveCameraIncidentsCompleted {
            add { CombineHandler(ref al, value); }
            remove { RemoveHandler(ref al, value); }
        }
        
        /// <remarks/>
        public event getActiveIncidentsCompletedEventHandler getActiveIncidentsCompleted {
            add { CombineHandler(ref am, value); }
            remove { RemoveHandler(ref am, value); }
        }
        
        /// <remarks/>
        public event getAllRulesCompletedEventHandler getAllRulesCompleted {
            add { CombineHandler(ref an, value); }
            remove { RemoveHandler(ref an, value); }
        }
    }
}
