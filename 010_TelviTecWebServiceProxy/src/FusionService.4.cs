namespace TelviTec.WebServiceProxy {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Lock-free subscribe. The current handler list is read once, a new combined list is built
        /// from that snapshot, and it is published only if the field still holds the snapshot.
        /// Delegates are immutable, so building the new list outside the swap cannot disturb
        /// readers that are already invoking the old one.
        /// </summary>
        public event ptzFocusCompletedEventHandler ptzFocusCompleted {
            add {
                // The snapshot is taken before the loop. Each retry instead takes its snapshot
                // from what CompareExchange returned, so the field is not read twice per attempt.
                ptzFocusCompletedEventHandler ptzFocusCompleted1 = this.ptzFocusCompletedField;
                ptzFocusCompletedEventHandler ptzFocusCompleted2;
                do {
                    // Remember which list this attempt is based on. It is both the comparand for
                    // the swap and the value the loop checks against afterwards.
                    ptzFocusCompleted2 = ptzFocusCompleted1;
                    ptzFocusCompletedEventHandler ptzFocusCompleted3 = 
                            ((ptzFocusCompletedEventHandler)(System.Delegate.Combine(ptzFocusCompleted2, value)));
                    // The field is replaced only if it still equals the snapshot, and the call
                    // returns whatever the field held. If another thread subscribed or
                    // unsubscribed in between, this attempt is dropped rather than overwriting
                    // that change, and the loop rebuilds from the newer list.
                    ptzFocusCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzFocusCompletedField, ptzFocusCompleted3, ptzFocusCompleted2);
                }
                while (((object)ptzFocusCompleted1 != (object)ptzFocusCompleted2));
            }
            // Lock-free unsubscribe, the mirror of the add accessor. The same snapshot, rebuild
            // and compare-and-swap cycle keeps concurrent add and remove calls from losing each
            // other's updates.
            remove {
                ptzFocusCompletedEventHandler ptzFocusCompleted1 = this.ptzFocusCompletedField;
                ptzFocusCompletedEventHandler ptzFocusCompleted2;
                do {
                    ptzFocusCompleted2 = ptzFocusCompleted1;
                    ptzFocusCompletedEventHandler ptzFocusCompleted3 = 
                            ((ptzFocusCompletedEventHandler)(System.Delegate.Remove(ptzFocusCompleted2, value)));
                    // A failed swap means the field changed after the snapshot. Retrying on the
                    // returned value keeps a concurrent subscription from being discarded by this
                    // removal.
                    ptzFocusCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzFocusCompletedField, ptzFocusCompleted3, ptzFocusCompleted2);
                }
                while (((object)ptzFocusCompleted1 != (object)ptzFocusCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove scheme as ptzFocusCompleted, applied to the field read in
        /// these accessors.
        /// </summary>
        public event ptzStopCompletedEventHandler ptzStopCompleted {
            add {
                ptzStopCompletedEventHandler ptzStopCompleted1 = this.ptzStopCompletedField;
                ptzStopCompletedEventHandler ptzStopCompleted2;
                do {
                    ptzStopCompleted2 = ptzStopCompleted1;
                    ptzStopCompletedEventHandler ptzStopCompleted3 = 
                            ((ptzStopCompletedEventHandler)(System.Delegate.Combine(ptzStopCompleted2, value)));
                    // Publishes only if no other thread changed the list since the snapshot;
                    // otherwise it retries with the list returned here.
                    ptzStopCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzStopCompletedField, ptzStopCompleted3, ptzStopCompleted2);
                }
                while (((object)ptzStopCompleted1 != (object)ptzStopCompleted2));
            }
            remove {
                ptzStopCompletedEventHandler ptzStopCompleted1 = this.ptzStopCompletedField;
                ptzStopCompletedEventHandler ptzStopCompleted2;
                do {
                    ptzStopCompleted2 = ptzStopCompleted1;
                    ptzStopCompletedEventHandler ptzStopCompleted3 = 
                            ((ptzStopCompletedEventHandler)(System.Delegate.Remove(ptzStopCompleted2, value)));
                    // A retry is based on the freshly returned list, so concurrent subscriptions
                    // survive this removal.
                    ptzStopCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzStopCompletedField, ptzStopCompleted3, ptzStopCompleted2);
                }
                while (((object)ptzStopCompleted1 != (object)ptzStopCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above. Adding a handler twice
        /// makes it run twice per completion.
        /// </summary>
        public event ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted {
            add {
                ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted1 = this.ptzGetPresetsCompletedField;
                ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted2;
                do {
                    ptzGetPresetsCompleted2 = ptzGetPresetsCompleted1;
                    ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted3 = 
                            ((ptzGetPresetsCompletedEventHandler)(System.Delegate.Combine(ptzGetPresetsCompleted2, value)));
                    // Swap succeeds only against the unchanged snapshot; a concurrent change
                    // forces another pass.
                    ptzGetPresetsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGetPresetsCompletedField, ptzGetPresetsCompleted3, ptzGetPresetsCompleted2);
                }
                while (((object)ptzGetPresetsCompleted1 != (object)ptzGetPresetsCompleted2));
            }
            remove {
                ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted1 = this.ptzGetPresetsCompletedField;
                ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted2;
                do {
                    ptzGetPresetsCompleted2 = ptzGetPresetsCompleted1;
                    ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted3 = 
                            ((ptzGetPresetsCompletedEventHandler)(System.Delegate.Remove(ptzGetPresetsCompleted2, value)));
                    // Removing a handler that was never added leaves the list unchanged, and the
                    // loop still ends after one swap.
                    ptzGetPresetsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGetPresetsCompletedField, ptzGetPresetsCompleted3, ptzGetPresetsCompleted2);
                }
                while (((object)ptzGetPresetsCompleted1 != (object)ptzGetPresetsCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event ptzSetPresetCompletedEventHandler ptzSetPresetCompleted {
            add {
                ptzSetPresetCompletedEventHandler ptzSetPresetCompleted1 = this.ptzSetPresetCompletedField;
                ptzSetPresetCompletedEventHandler ptzSetPresetCompleted2;
                do {
                    ptzSetPresetCompleted2 = ptzSetPresetCompleted1;
                    ptzSetPresetCompletedEventHandler ptzSetPresetCompleted3 = 
                            ((ptzSetPresetCompletedEventHandler)(System.Delegate.Combine(ptzSetPresetCompleted2, value)));
                    // On a lost race the returned list becomes the next snapshot, so no update
                    // from another thread is overwritten.
                    ptzSetPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetPresetCompletedField, ptzSetPresetCompleted3, ptzSetPresetCompleted2);
                }
                while (((object)ptzSetPresetCompleted1 != (object)ptzSetPresetCompleted2));
            }
            remove {
                ptzSetPresetCompletedEventHandler ptzSetPresetCompleted1 = this.ptzSetPresetCompletedField;
                ptzSetPresetCompletedEventHandler ptzSetPresetCompleted2;
                do {
                    ptzSetPresetCompleted2 = ptzSetPresetCompleted1;
                    ptzSetPresetCompletedEventHandler ptzSetPresetCompleted3 = 
                            ((ptzSetPresetCompletedEventHandler)(System.Delegate.Remove(ptzSetPresetCompleted2, value)));
                    // Removing the last remaining handler stores null, so the event then has no
                    // subscribers.
                    ptzSetPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetPresetCompletedField, ptzSetPresetCompleted3, ptzSetPresetCompleted2);
                }
                while (((object)ptzSetPresetCompleted1 != (object)ptzSetPresetCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted {
            add {
                ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted1 = this.ptzUpdatePresetCompletedField;
                ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted2;
                do {
                    ptzUpdatePresetCompleted2 = ptzUpdatePresetCompleted1;
                    ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted3 = 
                            ((ptzUpdatePresetCompletedEventHandler)(System.Delegate.Combine(ptzUpdatePresetCompleted2, value)));
                    // Retries until the combined list is built from the list that is actually
                    // stored.
                    ptzUpdatePresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzUpdatePresetCompletedField, ptzUpdatePresetCompleted3, ptzUpdatePresetCompleted2);
                }
                while (((object)ptzUpdatePresetCompleted1 != (object)ptzUpdatePresetCompleted2));
            }
            remove {
                ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted1 = this.ptzUpdatePresetCompletedField;
                ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted2;
                do {
                    ptzUpdatePresetCompleted2 = ptzUpdatePresetCompleted1;
                    ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted3 = 
                            ((ptzUpdatePresetCompletedEventHandler)(System.Delegate.Remove(ptzUpdatePresetCompleted2, value)));
                    // Remove drops only the most recent occurrence of a handler that was added
                    // more than once.
                    ptzUpdatePresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzUpdatePresetCompletedField, ptzUpdatePresetCompleted3, ptzUpdatePresetCompleted2);
                }
                while (((object)ptzUpdatePresetCompleted1 != (object)ptzUpdatePresetCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event ptzClearPresetCompletedEventHandler ptzClearPresetCompleted {
            add {
                ptzClearPresetCompletedEventHandler ptzClearPresetCompleted1 = this.ptzClearPresetCompletedField;
                ptzClearPresetCompletedEventHandler ptzClearPresetCompleted2;
                do {
                    ptzClearPresetCompleted2 = ptzClearPresetCompleted1;
                    ptzClearPresetCompletedEventHandler ptzClearPresetCompleted3 = 
                            ((ptzClearPresetCompletedEventHandler)(System.Delegate.Combine(ptzClearPresetCompleted2, value)));
                    // A concurrent subscribe or unsubscribe makes this swap fail, and the loop
                    // recombines from the newer list.
                    ptzClearPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzClearPresetCompletedField, ptzClearPresetCompleted3, ptzClearPresetCompleted2);
                }
                while (((object)ptzClearPresetCompleted1 != (object)ptzClearPresetCompleted2));
            }
            remove {
                ptzClearPresetCompletedEventHandler ptzClearPresetCompleted1 = this.ptzClearPresetCompletedField;
                ptzClearPresetCompletedEventHandler ptzClearPresetCompleted2;
                do {
                    ptzClearPresetCompleted2 = ptzClearPresetCompleted1;
                    ptzClearPresetCompletedEventHandler ptzClearPresetCompleted3 = 
                            ((ptzClearPresetCompletedEventHandler)(System.Delegate.Remove(ptzClearPresetCompleted2, value)));
                    // Retry keeps another thread's concurrent change to this list intact.
                    ptzClearPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzClearPresetCompletedField, ptzClearPresetCompleted3, ptzClearPresetCompleted2);
                }
                while (((object)ptzClearPresetCompleted1 != (object)ptzClearPresetCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted {
            add {
                ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted1 = this.ptzGoToPresetCompletedField;
                ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted2;
                do {
                    ptzGoToPresetCompleted2 = ptzGoToPresetCompleted1;
                    ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted3 = 
                            ((ptzGoToPresetCompletedEventHandler)(System.Delegate.Combine(ptzGoToPresetCompleted2, value)));
                    // Publishes only over the snapshot the new list was built from.
                    ptzGoToPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGoToPresetCompletedField, ptzGoToPresetCompleted3, ptzGoToPresetCompleted2);
                }
                while (((object)ptzGoToPresetCompleted1 != (object)ptzGoToPresetCompleted2));
            }
            remove {
                ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted1 = this.ptzGoToPresetCompletedField;
                ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted2;
                do {
                    ptzGoToPresetCompleted2 = ptzGoToPresetCompleted1;
                    ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted3 = 
                            ((ptzGoToPresetCompletedEventHandler)(System.Delegate.Remove(ptzGoToPresetCompleted2, value)));
                    // Removing an absent handler stores the same list back and ends after one
                    // pass.
                    ptzGoToPresetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGoToPresetCompletedField, ptzGoToPresetCompleted3, ptzGoToPresetCompleted2);
                }
                while (((object)ptzGoToPresetCompleted1 != (object)ptzGoToPresetCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event ptzIsHomeCompletedEventHandler ptzIsHomeCompleted {
            add {
                ptzIsHomeCompletedEventHandler ptzIsHomeCompleted1 = this.ptzIsHomeCompletedField;
                ptzIsHomeCompletedEventHandler ptzIsHomeCompleted2;
                do {
                    ptzIsHomeCompleted2 = ptzIsHomeCompleted1;
                    ptzIsHomeCompletedEventHandler ptzIsHomeCompleted3 = 
                            ((ptzIsHomeCompletedEventHandler)(System.Delegate.Combine(ptzIsHomeCompleted2, value)));
                    // A failed swap returns the newer list, which becomes the base for the next
                    // attempt.
                    ptzIsHomeCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzIsHomeCompletedField, ptzIsHomeCompleted3, ptzIsHomeCompleted2);
                }
                while (((object)ptzIsHomeCompleted1 != (object)ptzIsHomeCompleted2));
            }
            remove {
                ptzIsHomeCompletedEventHandler ptzIsHomeCompleted1 = this.ptzIsHomeCompletedField;
                ptzIsHomeCompletedEventHandler ptzIsHomeCompleted2;
                do {
                    ptzIsHomeCompleted2 = ptzIsHomeCompleted1;
                    ptzIsHomeCompletedEventHandler ptzIsHomeCompleted3 = 
                            ((ptzIsHomeCompletedEventHandler)(System.Delegate.Remove(ptzIsHomeCompleted2, value)));
                    // Removing the sole handler leaves null in the field.
                    ptzIsHomeCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzIsHomeCompletedField, ptzIsHomeCompleted3, ptzIsHomeCompleted2);
                }
                while (((object)ptzIsHomeCompleted1 != (object)ptzIsHomeCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted {
            add {
                ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted1 = this.ptzSetIrisOpenCompletedField;
                ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted2;
                do {
                    ptzSetIrisOpenCompleted2 = ptzSetIrisOpenCompleted1;
                    ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted3 = 
                            ((ptzSetIrisOpenCompletedEventHandler)(System.Delegate.Combine(ptzSetIrisOpenCompleted2, value)));
                    // Swap succeeds only if no other thread changed the list after the snapshot.
                    ptzSetIrisOpenCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetIrisOpenCompletedField, ptzSetIrisOpenCompleted3, ptzSetIrisOpenCompleted2);
                }
                while (((object)ptzSetIrisOpenCompleted1 != (object)ptzSetIrisOpenCompleted2));
            }
            remove {
                ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted1 = this.ptzSetIrisOpenCompletedField;
                ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted2;
                do {
                    ptzSetIrisOpenCompleted2 = ptzSetIrisOpenCompleted1;
                    ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted3 = 
                            ((ptzSetIrisOpenCompletedEventHandler)(System.Delegate.Remove(ptzSetIrisOpenCompleted2, value)));
                    // Each retry removes from the latest stored list, so concurrent additions are
                    // kept.
                    ptzSetIrisOpenCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetIrisOpenCompletedField, ptzSetIrisOpenCompleted3, ptzSetIrisOpenCompleted2);
                }
                while (((object)ptzSetIrisOpenCompleted1 != (object)ptzSetIrisOpenCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event ptzResetCompletedEventHandler ptzResetCompleted {
            add {
                ptzResetCompletedEventHandler ptzResetCompleted1 = this.ptzResetCompletedField;
                ptzResetCompletedEventHandler ptzResetCompleted2;
                do {
                    ptzResetCompleted2 = ptzResetCompleted1;
                    ptzResetCompletedEventHandler ptzResetCompleted3 = 
                            ((ptzResetCompletedEventHandler)(System.Delegate.Combine(ptzResetCompleted2, value)));
                    // On contention the loop repeats with the list returned here instead of
                    // re-reading the field.
                    ptzResetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzResetCompletedField, ptzResetCompleted3, ptzResetCompleted2);
                }
                while (((object)ptzResetCompleted1 != (object)ptzResetCompleted2));
            }
            remove {
                ptzResetCompletedEventHandler ptzResetCompleted1 = this.ptzResetCompletedField;
                ptzResetCompletedEventHandler ptzResetCompleted2;
                do {
                    ptzResetCompleted2 = ptzResetCompleted1;
                    ptzResetCompletedEventHandler ptzResetCompleted3 = 
                            ((ptzResetCompletedEventHandler)(System.Delegate.Remove(ptzResetCompleted2, value)));
                    // Remove takes out one occurrence; a handler added twice still runs once
                    // afterwards.
                    ptzResetCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzResetCompletedField, ptzResetCompleted3, ptzResetCompleted2);
                }
                while (((object)ptzResetCompleted1 != (object)ptzResetCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted {
            add {
                pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted1 = this.pauseAnalyticsCompletedField;
                pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted2;
                do {
                    pauseAnalyticsCompleted2 = pauseAnalyticsCompleted1;
                    pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted3 = 
                            ((pauseAnalyticsCompletedEventHandler)(System.Delegate.Combine(pauseAnalyticsCompleted2, value)));
                    // Publishes the combined list only over the unchanged snapshot.
                    pauseAnalyticsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.pauseAnalyticsCompletedField, pauseAnalyticsCompleted3, pauseAnalyticsCompleted2);
                }
                while (((object)pauseAnalyticsCompleted1 != (object)pauseAnalyticsCompleted2));
            }
            remove {
                pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted1 = this.pauseAnalyticsCompletedField;
                pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted2;
                do {
                    pauseAnalyticsCompleted2 = pauseAnalyticsCompleted1;
                    pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted3 = 
                            ((pauseAnalyticsCompletedEventHandler)(System.Delegate.Remove(pauseAnalyticsCompleted2, value)));
                    // Retry on a lost race so that another thread's change is not undone.
                    pauseAnalyticsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.pauseAnalyticsCompletedField, pauseAnalyticsCompleted3, pauseAnalyticsCompleted2);
                }
                while (((object)pauseAnalyticsCompleted1 != (object)pauseAnalyticsCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted {
            add {
                learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted1 = this.learnAndOptimizeAnalyticsCompletedField;
                learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted2;
                do {
                    learnAndOptimizeAnalyticsCompleted2 = learnAndOptimizeAnalyticsCompleted1;
                    learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted3 = 
                            ((learnAndOptimizeAnalyticsCompletedEventHandler)(System.Delegate.Combine(learnAndOptimizeAnalyticsCompleted2, value)));
                    // A concurrent change makes the swap fail, and the combination is redone from
                    // the returned list.
                    learnAndOptimizeAnalyticsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.learnAndOptimizeAnalyticsCompletedField, learnAndOptimizeAnalyticsCompleted3, learnAndOptimizeAnalyticsCompleted2);
                }
                while (((object)learnAndOptimizeAnalyticsCompleted1 != (object)learnAndOptimizeAnalyticsCompleted2));
            }
            remove {
                learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted1 = this.learnAndOptimizeAnalyticsCompletedField;
                learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted2;
                do {
                    learnAndOptimizeAnalyticsCompleted2 = learnAndOptimizeAnalyticsCompleted1;
                    learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted3 = 
                            ((learnAndOptimizeAnalyticsCompletedEventHandler)(System.Delegate.Remove(learnAndOptimizeAnalyticsCompleted2, value)));
                    // Removing a handler that is not present leaves the list as it was.
                    learnAndOptimizeAnalyticsCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.learnAndOptimizeAnalyticsCompletedField, learnAndOptimizeAnalyticsCompleted3, learnAndOptimizeAnalyticsCompleted2);
                }
                while (((object)learnAndOptimizeAnalyticsCompleted1 != (object)learnAndOptimizeAnalyticsCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event getArchiverStatusCompletedEventHandler getArchiverStatusCompleted {
            add {
                getArchiverStatusCompletedEventHandler getArchiverStatusCompleted1 = this.getArchiverStatusCompletedField;
                getArchiverStatusCompletedEventHandler getArchiverStatusCompleted2;
                do {
                    getArchiverStatusCompleted2 = getArchiverStatusCompleted1;
                    getArchiverStatusCompletedEventHandler getArchiverStatusCompleted3 = 
                            ((getArchiverStatusCompletedEventHandler)(System.Delegate.Combine(getArchiverStatusCompleted2, value)));
                    // Swap only against the snapshot the new list came from; otherwise retry.
                    getArchiverStatusCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiverStatusCompletedField, getArchiverStatusCompleted3, getArchiverStatusCompleted2);
                }
                while (((object)getArchiverStatusCompleted1 != (object)getArchiverStatusCompleted2));
            }
            remove {
                getArchiverStatusCompletedEventHandler getArchiverStatusCompleted1 = this.getArchiverStatusCompletedField;
                getArchiverStatusCompletedEventHandler getArchiverStatusCompleted2;
                do {
                    getArchiverStatusCompleted2 = getArchiverStatusCompleted1;
                    getArchiverStatusCompletedEventHandler getArchiverStatusCompleted3 = 
                            ((getArchiverStatusCompletedEventHandler)(System.Delegate.Remove(getArchiverStatusCompleted2, value)));
                    // Removing the final handler stores null.
                    getArchiverStatusCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiverStatusCompletedField, getArchiverStatusCompleted3, getArchiverStatusCompleted2);
                }
                while (((object)getArchiverStatusCompleted1 != (object)getArchiverStatusCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted {
            add {
                setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted1 = this.setArchiverConfigurationCompletedField;
                setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted2;
                do {
                    setArchiverConfigurationCompleted2 = setArchiverConfigurationCompleted1;
                    setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted3 = 
                            ((setArchiverConfigurationCompletedEventHandler)(System.Delegate.Combine(setArchiverConfigurationCompleted2, value)));
                    // A lost race returns the newer list for the next attempt, so no subscription
                    // is dropped.
                    setArchiverConfigurationCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverConfigurationCompletedField, setArchiverConfigurationCompleted3, setArchiverConfigurationCompleted2);
                }
                while (((object)setArchiverConfigurationCompleted1 != (object)setArchiverConfigurationCompleted2));
            }
            remove {
                setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted1 = this.setArchiverConfigurationCompletedField;
                setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted2;
                do {
                    setArchiverConfigurationCompleted2 = setArchiverConfigurationCompleted1;
                    setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted3 = 
                            ((setArchiverConfigurationCompletedEventHandler)(System.Delegate.Remove(setArchiverConfigurationCompleted2, value)));
                    // Each retry removes from the latest list, not from a stale one.
                    setArchiverConfigurationCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverConfigurationCompletedField, setArchiverConfigurationCompleted3, setArchiverConfigurationCompleted2);
                }
                while (((object)setArchiverConfigurationCompleted1 != (object)setArchiverConfigurationCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted {
            add {
                setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted1 = this.setArchiverCameraConfigurationCompletedField;
                setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted2;
                do {
                    setArchiverCameraConfigurationCompleted2 = setArchiverCameraConfigurationCompleted1;
                    setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted3 = 
                            ((setArchiverCameraConfigurationCompletedEventHandler)(System.Delegate.Combine(setArchiverCameraConfigurationCompleted2, value)));
                    // Publishes only if the field still holds the snapshot.
                    setArchiverCameraConfigurationCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverCameraConfigurationCompletedField, setArchiverCameraConfigurationCompleted3, setArchiverCameraConfigurationCompleted2);
                }
                while (((object)setArchiverCameraConfigurationCompleted1 != (object)setArchiverCameraConfigurationCompleted2));
            }
            remove {
                setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted1 = this.setArchiverCameraConfigurationCompletedField;
                setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted2;
                do {
                    setArchiverCameraConfigurationCompleted2 = setArchiverCameraConfigurationCompleted1;
                    setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted3 = 
                            ((setArchiverCameraConfigurationCompletedEventHandler)(System.Delegate.Remove(setArchiverCameraConfigurationCompleted2, value)));
                    // Remove drops the last occurrence only when a handler was added more than
                    // once.
                    setArchiverCameraConfigurationCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverCameraConfigurationCompletedField, setArchiverCameraConfigurationCompleted3, setArchiverCameraConfigurationCompleted2);
                }
                while (((object)setArchiverCameraConfigurationCompleted1 != (object)setArchiverCameraConfigurationCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted {
            add {
                getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted1 = this.getArchiveHistoryCompletedField;
                getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted2;
                do {
                    getArchiveHistoryCompleted2 = getArchiveHistoryCompleted1;
                    getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted3 = 
                            ((getArchiveHistoryCompletedEventHandler)(System.Delegate.Combine(getArchiveHistoryCompleted2, value)));
                    // Retries until no other thread changed the list between the read and the
                    // swap.
                    getArchiveHistoryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryCompletedField, getArchiveHistoryCompleted3, getArchiveHistoryCompleted2);
                }
                while (((object)getArchiveHistoryCompleted1 != (object)getArchiveHistoryCompleted2));
            }
            remove {
                getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted1 = this.getArchiveHistoryCompletedField;
                getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted2;
                do {
                    getArchiveHistoryCompleted2 = getArchiveHistoryCompleted1;
                    getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted3 = 
                            ((getArchiveHistoryCompletedEventHandler)(System.Delegate.Remove(getArchiveHistoryCompleted2, value)));
                    // Removing an absent handler stores the same list back.
                    getArchiveHistoryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryCompletedField, getArchiveHistoryCompleted3, getArchiveHistoryCompleted2);
                }
                while (((object)getArchiveHistoryCompleted1 != (object)getArchiveHistoryCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted {
            add {
                getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted1 = this.getArchiveCameraHistoryCompletedField;
                getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted2;
                do {
                    getArchiveCameraHistoryCompleted2 = getArchiveCameraHistoryCompleted1;
                    getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted3 = 
                            ((getArchiveCameraHistoryCompletedEventHandler)(System.Delegate.Combine(getArchiveCameraHistoryCompleted2, value)));
                    // A failed swap rebuilds from the returned list so concurrent updates survive.
                    getArchiveCameraHistoryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveCameraHistoryCompletedField, getArchiveCameraHistoryCompleted3, getArchiveCameraHistoryCompleted2);
                }
                while (((object)getArchiveCameraHistoryCompleted1 != (object)getArchiveCameraHistoryCompleted2));
            }
            remove {
                getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted1 = this.getArchiveCameraHistoryCompletedField;
                getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted2;
                do {
                    getArchiveCameraHistoryCompleted2 = getArchiveCameraHistoryCompleted1;
                    getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted3 = 
                            ((getArchiveCameraHistoryCompletedEventHandler)(System.Delegate.Remove(getArchiveCameraHistoryCompleted2, value)));
                    // Removing the only handler leaves null in the field.
                    getArchiveCameraHistoryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveCameraHistoryCompletedField, getArchiveCameraHistoryCompleted3, getArchiveCameraHistoryCompleted2);
                }
                while (((object)getArchiveCameraHistoryCompleted1 != (object)getArchiveCameraHistoryCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted {
            add {
                getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted1 = this.getArchiveHistoryEntryCompletedField;
                getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted2;
                do {
                    getArchiveHistoryEntryCompleted2 = getArchiveHistoryEntryCompleted1;
                    getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted3 = 
                            ((getArchiveHistoryEntryCompletedEventHandler)(System.Delegate.Combine(getArchiveHistoryEntryCompleted2, value)));
                    // Swap succeeds only over the unchanged snapshot.
                    getArchiveHistoryEntryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryEntryCompletedField, getArchiveHistoryEntryCompleted3, getArchiveHistoryEntryCompleted2);
                }
                while (((object)getArchiveHistoryEntryCompleted1 != (object)getArchiveHistoryEntryCompleted2));
            }
            remove {
                getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted1 = this.getArchiveHistoryEntryCompletedField;
                getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted2;
                do {
                    getArchiveHistoryEntryCompleted2 = getArchiveHistoryEntryCompleted1;
                    getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted3 = 
                            ((getArchiveHistoryEntryCompletedEventHandler)(System.Delegate.Remove(getArchiveHistoryEntryCompleted2, value)));
                    // Retry keeps a concurrent subscription from being lost by this removal.
                    getArchiveHistoryEntryCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryEntryCompletedField, getArchiveHistoryEntryCompleted3, getArchiveHistoryEntryCompleted2);
                }
                while (((object)getArchiveHistoryEntryCompleted1 != (object)getArchiveHistoryEntryCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted {
            add {
                getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted1 = this.getOldestAvailableVideoTimeCompletedField;
                getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted2;
                do {
                    getOldestAvailableVideoTimeCompleted2 = getOldestAvailableVideoTimeCompleted1;
                    getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted3 = 
                            ((getOldestAvailableVideoTimeCompletedEventHandler)(System.Delegate.Combine(getOldestAvailableVideoTimeCompleted2, value)));
                    // On contention the returned list becomes the base for the next attempt.
                    getOldestAvailableVideoTimeCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getOldestAvailableVideoTimeCompletedField, getOldestAvailableVideoTimeCompleted3, getOldestAvailableVideoTimeCompleted2);
                }
                while (((object)getOldestAvailableVideoTimeCompleted1 != (object)getOldestAvailableVideoTimeCompleted2));
            }
            remove {
                getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted1 = this.getOldestAvailableVideoTimeCompletedField;
                getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted2;
                do {
                    getOldestAvailableVideoTimeCompleted2 = getOldestAvailableVideoTimeCompleted1;
                    getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted3 = 
                            ((getOldestAvailableVideoTimeCompletedEventHandler)(System.Delegate.Remove(getOldestAvailableVideoTimeCompleted2, value)));
                    // Remove takes out one occurrence per call.
                    getOldestAvailableVideoTimeCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getOldestAvailableVideoTimeCompletedField, getOldestAvailableVideoTimeCompleted3, getOldestAvailableVideoTimeCompleted2);
                }
                while (((object)getOldestAvailableVideoTimeCompleted1 != (object)getOldestAvailableVideoTimeCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event getVideoFilesCompletedEventHandler getVideoFilesCompleted {
            add {
                getVideoFilesCompletedEventHandler getVideoFilesCompleted1 = this.getVideoFilesCompletedField;
                getVideoFilesCompletedEventHandler getVideoFilesCompleted2;
                do {
                    getVideoFilesCompleted2 = getVideoFilesCompleted1;
                    getVideoFilesCompletedEventHandler getVideoFilesCompleted3 = 
                            ((getVideoFilesCompletedEventHandler)(System.Delegate.Combine(getVideoFilesCompleted2, value)));
                    // Publishes only if no other thread changed the list since it was read.
                    getVideoFilesCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getVideoFilesCompletedField, getVideoFilesCompleted3, getVideoFilesCompleted2);
                }
                while (((object)getVideoFilesCompleted1 != (object)getVideoFilesCompleted2));
            }
            remove {
                getVideoFilesCompletedEventHandler getVideoFilesCompleted1 = this.getVideoFilesCompletedField;
                getVideoFilesCompletedEventHandler getVideoFilesCompleted2;
                do {
                    getVideoFilesCompleted2 = getVideoFilesCompleted1;
                    getVideoFilesCompletedEventHandler getVideoFilesCompleted3 = 
                            ((getVideoFilesCompletedEventHandler)(System.Delegate.Remove(getVideoFilesCompleted2, value)));
                    // Removing the last handler stores null.
                    getVideoFilesCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getVideoFilesCompletedField, getVideoFilesCompleted3, getVideoFilesCompleted2);
                }
                while (((object)getVideoFilesCompleted1 != (object)getVideoFilesCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted {
            add {
                activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted1 = this.activateManualAlarmOutputCompletedField;
                activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted2;
                do {
                    activateManualAlarmOutputCompleted2 = activateManualAlarmOutputCompleted1;
                    activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted3 = 
                            ((activateManualAlarmOutputCompletedEventHandler)(System.Delegate.Combine(activateManualAlarmOutputCompleted2, value)));
                    // A lost race repeats the combine on the newer list instead of overwriting it.
                    activateManualAlarmOutputCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.activateManualAlarmOutputCompletedField, activateManualAlarmOutputCompleted3, activateManualAlarmOutputCompleted2);
                }
                while (((object)activateManualAlarmOutputCompleted1 != (object)activateManualAlarmOutputCompleted2));
            }
            remove {
                activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted1 = this.activateManualAlarmOutputCompletedField;
                activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted2;
                do {
                    activateManualAlarmOutputCompleted2 = activateManualAlarmOutputCompleted1;
                    activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted3 = 
                            ((activateManualAlarmOutputCompletedEventHandler)(System.Delegate.Remove(activateManualAlarmOutputCompleted2, value)));
                    // Removing a handler never added leaves the list unchanged.
                    activateManualAlarmOutputCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.activateManualAlarmOutputCompletedField, activateManualAlarmOutputCompleted3, activateManualAlarmOutputCompleted2);
                }
                while (((object)activateManualAlarmOutputCompleted1 != (object)activateManualAlarmOutputCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted {
            add {
                deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted1 = this.deactivateManualAlarmOutputCompletedField;
                deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted2;
                do {
                    deactivateManualAlarmOutputCompleted2 = deactivateManualAlarmOutputCompleted1;
                    deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted3 = 
                            ((deactivateManualAlarmOutputCompletedEventHandler)(System.Delegate.Combine(deactivateManualAlarmOutputCompleted2, value)));
                    // Swap only against the snapshot; otherwise loop with the returned list.
                    deactivateManualAlarmOutputCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.deactivateManualAlarmOutputCompletedField, deactivateManualAlarmOutputCompleted3, deactivateManualAlarmOutputCompleted2);
                }
                while (((object)deactivateManualAlarmOutputCompleted1 != (object)deactivateManualAlarmOutputCompleted2));
            }
            remove {
                deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted1 = this.deactivateManualAlarmOutputCompletedField;
                deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted2;
                do {
                    deactivateManualAlarmOutputCompleted2 = deactivateManualAlarmOutputCompleted1;
                    deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted3 = 
                            ((deactivateManualAlarmOutputCompletedEventHandler)(System.Delegate.Remove(deactivateManualAlarmOutputCompleted2, value)));
                    // Each retry removes from the current list, so concurrent additions remain.
                    deactivateManualAlarmOutputCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.deactivateManualAlarmOutputCompletedField, deactivateManualAlarmOutputCompleted3, deactivateManualAlarmOutputCompleted2);
                }
                while (((object)deactivateManualAlarmOutputCompleted1 != (object)deactivateManualAlarmOutputCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event startAudioTestToneCompletedEventHandler startAudioTestToneCompleted {
            add {
                startAudioTestToneCompletedEventHandler startAudioTestToneCompleted1 = this.startAudioTestToneCompletedField;
                startAudioTestToneCompletedEventHandler startAudioTestToneCompleted2;
                do {
                    startAudioTestToneCompleted2 = startAudioTestToneCompleted1;
                    startAudioTestToneCompletedEventHandler startAudioTestToneCompleted3 = 
                            ((startAudioTestToneCompletedEventHandler)(System.Delegate.Combine(startAudioTestToneCompleted2, value)));
                    // Retries until the stored list is the one the combination was based on.
                    startAudioTestToneCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.startAudioTestToneCompletedField, startAudioTestToneCompleted3, startAudioTestToneCompleted2);
                }
                while (((object)startAudioTestToneCompleted1 != (object)startAudioTestToneCompleted2));
            }
            remove {
                startAudioTestToneCompletedEventHandler startAudioTestToneCompleted1 = this.startAudioTestToneCompletedField;
                startAudioTestToneCompletedEventHandler startAudioTestToneCompleted2;
                do {
                    startAudioTestToneCompleted2 = startAudioTestToneCompleted1;
                    startAudioTestToneCompletedEventHandler startAudioTestToneCompleted3 = 
                            ((startAudioTestToneCompletedEventHandler)(System.Delegate.Remove(startAudioTestToneCompleted2, value)));
                    // A handler added twice needs two removals before it stops running.
                    startAudioTestToneCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.startAudioTestToneCompletedField, startAudioTestToneCompleted3, startAudioTestToneCompleted2);
                }
                while (((object)startAudioTestToneCompleted1 != (object)startAudioTestToneCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted {
            add {
                stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted1 = this.stopAudioTestToneCompletedField;
                stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted2;
                do {
                    stopAudioTestToneCompleted2 = stopAudioTestToneCompleted1;
                    stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted3 = 
                            ((stopAudioTestToneCompletedEventHandler)(System.Delegate.Combine(stopAudioTestToneCompleted2, value)));
                    // A failed swap returns the newer list, which seeds the next attempt.
                    stopAudioTestToneCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.stopAudioTestToneCompletedField, stopAudioTestToneCompleted3, stopAudioTestToneCompleted2);
                }
                while (((object)stopAudioTestToneCompleted1 != (object)stopAudioTestToneCompleted2));
            }
            remove {
                stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted1 = this.stopAudioTestToneCompletedField;
                stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted2;
                do {
                    stopAudioTestToneCompleted2 = stopAudioTestToneCompleted1;
                    stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted3 = 
                            ((stopAudioTestToneCompletedEventHandler)(System.Delegate.Remove(stopAudioTestToneCompleted2, value)));
                    // Removing the sole handler leaves null.
                    stopAudioTestToneCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.stopAudioTestToneCompletedField, stopAudioTestToneCompleted3, stopAudioTestToneCompleted2);
                }
                while (((object)stopAudioTestToneCompleted1 != (object)stopAudioTestToneCompleted2));
            }
        }
        
        /// <summary>
        /// Same compare-and-swap subscription scheme as the events above.
        /// </summary>
        public event getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted {
            add {
                getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted1 = this.getAnalyticsFilterCompletedField;
                getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted2;
                do {
                    getAnalyticsFilterCompleted2 = getAnalyticsFilterCompleted1;
                    getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted3 = 
                            ((getAnalyticsFilterCompletedEventHandler)(System.Delegate.Combine(getAnalyticsFilterCompleted2, value)));
                    // Publishes only over the unchanged snapshot.
                    getAnalyticsFilterCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getAnalyticsFilterCompletedField, getAnalyticsFilterCompleted3, getAnalyticsFilterCompleted2);
                }
                while (((object)getAnalyticsFilterCompleted1 != (object)getAnalyticsFilterCompleted2));
            }
            remove {
                getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted1 = this.getAnalyticsFilterCompletedField;
                getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted2;
                do {
                    getAnalyticsFilterCompleted2 = getAnalyticsFilterCompleted1;
                    getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted3 = 
                            ((getAnalyticsFilterCompletedEventHandler)(System.Delegate.Remove(getAnalyticsFilterCompleted2, value)));
                    // Retry on contention so another thread's change is kept.
                    getAnalyticsFilterCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.getAnalyticsFilterCompletedField, getAnalyticsFilterCompleted3, getAnalyticsFilterCompleted2);
                }
                while (((object)getAnalyticsFilterCompleted1 != (object)getAnalyticsFilterCompleted2));
            }
        }
        
        /// <summary>
        /// Same lock-free add/remove pattern as the other completion events.
        /// </summary>
        public event setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted {
            add {
                setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted1 = this.setAnalyticsFilterCompletedField;
                setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted2;
                do {
                    setAnalyticsFilterCompleted2 = setAnalyticsFilterCompleted1;
                    setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted3 = 
                            ((setAnalyticsFilterCompletedEventHandler)(System.Delegate.Combine(setAnalyticsFilterCompleted2, value)));
                    // A concurrent change makes the swap fail, and the list is recombined from the
                    // returned value.
                    setAnalyticsFilterCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setAnalyticsFilterCompletedField, setAnalyticsFilterCompleted3, setAnalyticsFilterCompleted2);
                }
                while (((object)setAnalyticsFilterCompleted1 != (object)setAnalyticsFilterCompleted2));
            }
            remove {
                setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted1 = this.setAnalyticsFilterCompletedField;
                setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted2;
                do {
                    setAnalyticsFilterCompleted2 = setAnalyticsFilterCompleted1;
                    setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted3 = 
                            ((setAnalyticsFilterCompletedEventHandler)(System.Delegate.Remove(setAnalyticsFilterCompleted2, value)));
                    // Removing an absent handler stores the same list back and ends after one
                    // pass.
                    setAnalyticsFilterCompleted1 = 
                            System.Threading.Interlocked.CompareExchange(ref this.setAnalyticsFilterCompletedField, setAnalyticsFilterCompleted3, setAnalyticsFilterCompleted2);
                }
                while (((object)setAnalyticsFilterCompleted1 != (object)setAnalyticsFilterCompleted2));
            }
        }
    }
}
