/*
 * Exposes completion events for the asynchronous operations of the FusionService SOAP client,
 * covering PTZ control, analytics, archiver queries, video files, alarm outputs, audio test tones
 * and analytics filters. Each event has hand-written add and remove accessors that keep its
 * subscriber chain in a per-event backing field. Instead of taking a lock, the accessors replace
 * that field with a compare-and-swap retry loop. A subscribe or unsubscribe builds a new immutable
 * delegate from a snapshot of the field and publishes it only if no other thread changed the field
 * in the meantime; otherwise it retries with the newer value. Events share no state with one
 * another, and their accessors can be called in any order.
 */
namespace TelviTec.WebServiceProxy {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Subscribers are kept as one multicast delegate in ptzFocusCompletedField, and a null
        /// field means there are none. Because delegates are immutable, any code that reads the
        /// field gets a stable snapshot of the chain even while other threads add or remove
        /// handlers.
        /// </summary>
        public event ptzFocusCompletedEventHandler ptzFocusCompleted {
            // Appends value to the end of the chain, so handlers run in subscription order when
            // the delegate is invoked. Subscribing a null handler leaves the chain as it was, and
            // subscribing the same handler twice puts it in the chain twice.
            add {
                // Plain read of the shared field. It may already be out of date when
                // CompareExchange runs, which is why the exchange result is checked and the work
                // repeated rather than trusted.
                ptzFocusCompletedEventHandler current = this.ptzFocusCompletedField;
                ptzFocusCompletedEventHandler previous;
                // Worked race: the field is null and two threads add A and B. Both read null. The
                // first CompareExchange stores A and returns null, so that thread stops. The
                // second finds A in the field, stores nothing and gets A back. A differs from its
                // previous value of null, so it loops, builds A+B and succeeds on the next pass.
                do {
                    // previous is the exact reference the new chain is built from, and
                    // CompareExchange uses it as the expected value, so a write only lands if the
                    // field still holds what the chain was derived from.
                    previous = current;
                    // Combine returns a new delegate and leaves previous untouched, so a lost race
                    // discards updated with nothing to undo. Combine(null, A) is A itself, and
                    // Combine(A, B) is a fresh two-entry chain.
                    ptzFocusCompletedEventHandler updated = 
                            ((ptzFocusCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // CompareExchange stores updated only when the field still holds previous, and
                    // in every case returns the value the field held before the call. That return
                    // value becomes current, which feeds both the exit test and, on failure, the
                    // next attempt.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzFocusCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Unsubscribing removes the last occurrence of value's invocation list from the chain.
            // If value is null or not subscribed, Remove returns previous itself, the exchange
            // writes back the same reference, and the loop ends after one pass with the chain
            // unchanged.
            remove {
                ptzFocusCompletedEventHandler current = this.ptzFocusCompletedField;
                ptzFocusCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzFocusCompletedEventHandler updated = 
                            ((ptzFocusCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    // The loop condition casts both sides to object so the test is a reference
                    // comparison. The == on delegate types compares targets and methods, so an
                    // equal but distinct chain installed by another thread would otherwise be
                    // mistaken for a successful swap.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzFocusCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Uses the same lock-free chain replacement as ptzFocusCompleted, but on its own field,
        /// ptzStopCompletedField, so contention on one event never forces a retry on another.
        /// </summary>
        public event ptzStopCompletedEventHandler ptzStopCompleted {
            // The add accessor only ever grows the chain or leaves it as is, so repeated
            // subscriptions of one handler accumulate until matching removals are made.
            add {
                ptzStopCompletedEventHandler current = this.ptzStopCompletedField;
                ptzStopCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzStopCompletedEventHandler updated = 
                            ((ptzStopCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzStopCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // With chain A+B+A, removing A takes out the trailing A and leaves A+B; the first A
            // stays until a second removal.
            remove {
                ptzStopCompletedEventHandler current = this.ptzStopCompletedField;
                ptzStopCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzStopCompletedEventHandler updated = 
                            ((ptzStopCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzStopCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Handlers for ptzGetPresetsCompleted live in ptzGetPresetsCompletedField. Each change
        /// installs a brand-new chain object and never edits the existing one.
        /// </summary>
        public event ptzGetPresetsCompletedEventHandler ptzGetPresetsCompleted {
            add {
                ptzGetPresetsCompletedEventHandler current = this.ptzGetPresetsCompletedField;
                ptzGetPresetsCompletedEventHandler previous;
                // Each pass starts from the freshest value seen, so a retry never combines onto a
                // chain that has already been replaced.
                do {
                    previous = current;
                    ptzGetPresetsCompletedEventHandler updated = 
                            ((ptzGetPresetsCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGetPresetsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // When value is itself a multicast chain such as Combine(A, B), Remove only takes it
            // out if A then B appear next to each other in that order. Otherwise the chain is left
            // as it was.
            remove {
                ptzGetPresetsCompletedEventHandler current = this.ptzGetPresetsCompletedField;
                ptzGetPresetsCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzGetPresetsCompletedEventHandler updated = 
                            ((ptzGetPresetsCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGetPresetsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// These accessors change ptzSetPresetCompletedField only through CompareExchange, and each
        /// write lands only if the field still holds the snapshot the new chain was built from.
        /// </summary>
        public event ptzSetPresetCompletedEventHandler ptzSetPresetCompleted {
            add {
                ptzSetPresetCompletedEventHandler current = this.ptzSetPresetCompletedField;
                ptzSetPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    // The cast back to the event's own delegate type is needed because Combine is
                    // declared to return System.Delegate. It holds here because both operands are
                    // of this type or null.
                    ptzSetPresetCompletedEventHandler updated = 
                            ((ptzSetPresetCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // When the handler is absent, removal is a single pass: one read, one Remove that
            // returns its input, and one exchange that rewrites the same reference.
            remove {
                ptzSetPresetCompletedEventHandler current = this.ptzSetPresetCompletedField;
                ptzSetPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzSetPresetCompletedEventHandler updated = 
                            ((ptzSetPresetCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// A thread only retries when another thread's exchange on ptzUpdatePresetCompletedField
        /// committed in between, so every round of contention commits at least one subscriber
        /// change.
        /// </summary>
        public event ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompleted {
            add {
                ptzUpdatePresetCompletedEventHandler current = this.ptzUpdatePresetCompletedField;
                ptzUpdatePresetCompletedEventHandler previous;
                do {
                    // Worked case: the field holds A, and this thread adds C while another removes
                    // A. If the removal commits first, this exchange sees null instead of A and
                    // fails, and the next pass builds Combine(null, C), which is C.
                    previous = current;
                    ptzUpdatePresetCompletedEventHandler updated = 
                            ((ptzUpdatePresetCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzUpdatePresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Once the last handler is removed, ptzUpdatePresetCompletedField is null again, the
            // same state as before any subscription.
            remove {
                ptzUpdatePresetCompletedEventHandler current = this.ptzUpdatePresetCompletedField;
                ptzUpdatePresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzUpdatePresetCompletedEventHandler updated = 
                            ((ptzUpdatePresetCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzUpdatePresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Its own backing field is ptzClearPresetCompletedField. The accessors mirror those of
        /// ptzFocusCompleted, differing only in delegate type and field.
        /// </summary>
        public event ptzClearPresetCompletedEventHandler ptzClearPresetCompleted {
            add {
                ptzClearPresetCompletedEventHandler current = this.ptzClearPresetCompletedField;
                ptzClearPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzClearPresetCompletedEventHandler updated = 
                            ((ptzClearPresetCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // If value is null, updated is previous, so the exchange either writes the
                    // same reference back or retries until it observes the field unchanged.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzClearPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // A handler added twice needs two unsubscribe calls; after one call the chain still
            // invokes it once.
            remove {
                ptzClearPresetCompletedEventHandler current = this.ptzClearPresetCompletedField;
                ptzClearPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzClearPresetCompletedEventHandler updated = 
                            ((ptzClearPresetCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzClearPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Handlers are held in ptzGoToPresetCompletedField. Any copy of the field taken before a
        /// subscription keeps the old immutable chain, so a handler added afterwards is not part of
        /// that copy.
        /// </summary>
        public event ptzGoToPresetCompletedEventHandler ptzGoToPresetCompleted {
            add {
                ptzGoToPresetCompletedEventHandler current = this.ptzGoToPresetCompletedField;
                ptzGoToPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzGoToPresetCompletedEventHandler updated = 
                            ((ptzGoToPresetCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Only the thread whose exchange returns its own previous value commits; every
                    // other thread gets a newer chain back and rebuilds from it.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGoToPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Remove matches entries by target and method, so a new delegate instance wrapping the
            // same method on the same object unsubscribes the earlier one.
            remove {
                ptzGoToPresetCompletedEventHandler current = this.ptzGoToPresetCompletedField;
                ptzGoToPresetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzGoToPresetCompletedEventHandler updated = 
                            ((ptzGoToPresetCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzGoToPresetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The subscription chain for ptzIsHomeCompleted is kept in ptzIsHomeCompletedField and
        /// maintained with the same read, build, compare-and-swap cycle as the other events.
        /// </summary>
        public event ptzIsHomeCompletedEventHandler ptzIsHomeCompleted {
            add {
                // Reading into current before the do block lets the first pass start directly.
                // Later passes reuse the value returned by the failed exchange instead of reading
                // the field again.
                ptzIsHomeCompletedEventHandler current = this.ptzIsHomeCompletedField;
                ptzIsHomeCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzIsHomeCompletedEventHandler updated = 
                            ((ptzIsHomeCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzIsHomeCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // On an empty event, Remove(null, value) returns null, the exchange writes null over
            // null, and the loop ends at once.
            remove {
                ptzIsHomeCompletedEventHandler current = this.ptzIsHomeCompletedField;
                ptzIsHomeCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzIsHomeCompletedEventHandler updated = 
                            ((ptzIsHomeCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzIsHomeCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Handlers for ptzSetIrisOpenCompleted are held in ptzSetIrisOpenCompletedField.
        /// </summary>
        public event ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompleted {
            add {
                ptzSetIrisOpenCompletedEventHandler current = this.ptzSetIrisOpenCompletedField;
                ptzSetIrisOpenCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzSetIrisOpenCompletedEventHandler updated = 
                            ((ptzSetIrisOpenCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Under contention this loop can spin several times. Each pass builds at most
                    // one new chain and holds no lock, so a paused thread cannot block other
                    // subscribers of this event.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetIrisOpenCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removing B from the three-handler chain A+B+C yields A+C, keeping the order of the
            // remaining handlers.
            remove {
                ptzSetIrisOpenCompletedEventHandler current = this.ptzSetIrisOpenCompletedField;
                ptzSetIrisOpenCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzSetIrisOpenCompletedEventHandler updated = 
                            ((ptzSetIrisOpenCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzSetIrisOpenCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// ptzResetCompletedField holds the handlers for ptzResetCompleted; null means none.
        /// </summary>
        public event ptzResetCompletedEventHandler ptzResetCompleted {
            add {
                ptzResetCompletedEventHandler current = this.ptzResetCompletedField;
                ptzResetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzResetCompletedEventHandler updated = 
                            ((ptzResetCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzResetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removal works on the snapshot in previous. If another thread appended the same
            // handler after that snapshot, the retry sees the newer chain and removes that later
            // copy, since it is now the last occurrence.
            remove {
                ptzResetCompletedEventHandler current = this.ptzResetCompletedField;
                ptzResetCompletedEventHandler previous;
                do {
                    previous = current;
                    ptzResetCompletedEventHandler updated = 
                            ((ptzResetCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.ptzResetCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The handler chain for pauseAnalyticsCompleted lives in pauseAnalyticsCompletedField and
        /// uses the accessor pattern shared by the events here.
        /// </summary>
        public event pauseAnalyticsCompletedEventHandler pauseAnalyticsCompleted {
            add {
                pauseAnalyticsCompletedEventHandler current = this.pauseAnalyticsCompletedField;
                pauseAnalyticsCompletedEventHandler previous;
                do {
                    previous = current;
                    pauseAnalyticsCompletedEventHandler updated = 
                            ((pauseAnalyticsCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Example with one competing writer: previous is A, and another thread swaps
                    // in A+X first. The exchange returns A+X, the loop repeats, and value is
                    // appended after X.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.pauseAnalyticsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // If another thread removes the same handler first, the retry finds it missing and
            // Remove returns the chain unchanged, so a double unsubscribe leaves the other
            // handlers in place.
            remove {
                pauseAnalyticsCompletedEventHandler current = this.pauseAnalyticsCompletedField;
                pauseAnalyticsCompletedEventHandler previous;
                do {
                    previous = current;
                    pauseAnalyticsCompletedEventHandler updated = 
                            ((pauseAnalyticsCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.pauseAnalyticsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The chain is kept in learnAndOptimizeAnalyticsCompletedField.
        /// </summary>
        public event learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompleted {
            add {
                learnAndOptimizeAnalyticsCompletedEventHandler current = this.learnAndOptimizeAnalyticsCompletedField;
                learnAndOptimizeAnalyticsCompletedEventHandler previous;
                do {
                    previous = current;
                    learnAndOptimizeAnalyticsCompletedEventHandler updated = 
                            ((learnAndOptimizeAnalyticsCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Interlocked.CompareExchange is a full memory barrier, so a chain published
                    // here is visible to threads that read the field afterwards.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.learnAndOptimizeAnalyticsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Unsubscribing a handler that was never subscribed leaves every existing handler of
            // learnAndOptimizeAnalyticsCompleted in place.
            remove {
                learnAndOptimizeAnalyticsCompletedEventHandler current = this.learnAndOptimizeAnalyticsCompletedField;
                learnAndOptimizeAnalyticsCompletedEventHandler previous;
                do {
                    previous = current;
                    learnAndOptimizeAnalyticsCompletedEventHandler updated = 
                            ((learnAndOptimizeAnalyticsCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.learnAndOptimizeAnalyticsCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Subscribers for getArchiverStatusCompleted are stored in getArchiverStatusCompletedField
        /// and changed only by replacing the whole chain.
        /// </summary>
        public event getArchiverStatusCompletedEventHandler getArchiverStatusCompleted {
            add {
                getArchiverStatusCompletedEventHandler current = this.getArchiverStatusCompletedField;
                getArchiverStatusCompletedEventHandler previous;
                do {
                    // previous is reset at the top of every pass, so the expected value given to
                    // CompareExchange always matches the chain that updated was built from.
                    previous = current;
                    getArchiverStatusCompletedEventHandler updated = 
                            ((getArchiverStatusCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiverStatusCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removal under contention, with chain A+B: one thread removes A while another adds C.
            // Whichever exchange commits second retries and rebuilds, and the result is B+C in
            // either order.
            remove {
                getArchiverStatusCompletedEventHandler current = this.getArchiverStatusCompletedField;
                getArchiverStatusCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiverStatusCompletedEventHandler updated = 
                            ((getArchiverStatusCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiverStatusCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// setArchiverConfigurationCompletedField holds the subscribers, and the accessors follow
        /// the shared compare-and-swap pattern.
        /// </summary>
        public event setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompleted {
            add {
                setArchiverConfigurationCompletedEventHandler current = this.setArchiverConfigurationCompletedField;
                setArchiverConfigurationCompletedEventHandler previous;
                do {
                    previous = current;
                    setArchiverConfigurationCompletedEventHandler updated = 
                            ((setArchiverConfigurationCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // A failed exchange writes nothing, so the field is never left holding a chain
                    // built from an outdated snapshot.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverConfigurationCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removing a handler yields a new chain without it; the chain that was replaced is not
            // modified, so any earlier copy of it still holds that handler.
            remove {
                setArchiverConfigurationCompletedEventHandler current = this.setArchiverConfigurationCompletedField;
                setArchiverConfigurationCompletedEventHandler previous;
                do {
                    previous = current;
                    setArchiverConfigurationCompletedEventHandler updated = 
                            ((setArchiverConfigurationCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverConfigurationCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// setArchiverCameraConfigurationCompletedField backs this event. Subscribing and
        /// unsubscribing here never touches setArchiverConfigurationCompletedField or any other
        /// event's field.
        /// </summary>
        public event setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompleted {
            add {
                setArchiverCameraConfigurationCompletedEventHandler current = this.setArchiverCameraConfigurationCompletedField;
                setArchiverCameraConfigurationCompletedEventHandler previous;
                do {
                    previous = current;
                    setArchiverCameraConfigurationCompletedEventHandler updated = 
                            ((setArchiverCameraConfigurationCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Success is detected by identity: the exchange committed exactly when the
                    // reference it returns is the one stored in previous.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverCameraConfigurationCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Remove(A+B, B) yields A, and Remove(A, A) yields null.
            remove {
                setArchiverCameraConfigurationCompletedEventHandler current = this.setArchiverCameraConfigurationCompletedField;
                setArchiverCameraConfigurationCompletedEventHandler previous;
                do {
                    previous = current;
                    setArchiverCameraConfigurationCompletedEventHandler updated = 
                            ((setArchiverCameraConfigurationCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setArchiverCameraConfigurationCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The handler chain for getArchiveHistoryCompleted lives in
        /// getArchiveHistoryCompletedField.
        /// </summary>
        public event getArchiveHistoryCompletedEventHandler getArchiveHistoryCompleted {
            add {
                getArchiveHistoryCompletedEventHandler current = this.getArchiveHistoryCompletedField;
                getArchiveHistoryCompletedEventHandler previous;
                do {
                    previous = current;
                    // With existing chain A+B and value C, updated becomes A+B+C, so C runs last
                    // when the chain is invoked.
                    getArchiveHistoryCompletedEventHandler updated = 
                            ((getArchiveHistoryCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // When the handler is absent or null, unsubscribing leaves the chain as it was.
            remove {
                getArchiveHistoryCompletedEventHandler current = this.getArchiveHistoryCompletedField;
                getArchiveHistoryCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiveHistoryCompletedEventHandler updated = 
                            ((getArchiveHistoryCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// getArchiveCameraHistoryCompletedField holds this event's handlers, managed independently
        /// of getArchiveHistoryCompletedField.
        /// </summary>
        public event getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompleted {
            add {
                getArchiveCameraHistoryCompletedEventHandler current = this.getArchiveCameraHistoryCompletedField;
                getArchiveCameraHistoryCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiveCameraHistoryCompletedEventHandler updated = 
                            ((getArchiveCameraHistoryCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // No lock is taken, so a handler that subscribes or unsubscribes from inside
                    // another thread's callback cannot deadlock on this accessor.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveCameraHistoryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Each pass reads nothing new from the field directly; the retry input comes from the
            // previous exchange's return value.
            remove {
                getArchiveCameraHistoryCompletedEventHandler current = this.getArchiveCameraHistoryCompletedField;
                getArchiveCameraHistoryCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiveCameraHistoryCompletedEventHandler updated = 
                            ((getArchiveCameraHistoryCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveCameraHistoryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Subscribers to getArchiveHistoryEntryCompleted are kept in
        /// getArchiveHistoryEntryCompletedField.
        /// </summary>
        public event getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompleted {
            add {
                getArchiveHistoryEntryCompletedEventHandler current = this.getArchiveHistoryEntryCompletedField;
                getArchiveHistoryEntryCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiveHistoryEntryCompletedEventHandler updated = 
                            ((getArchiveHistoryEntryCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // If the field holds A+B and value is A, updated is A+B+A, because duplicates
                    // are kept rather than merged.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryEntryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Remove on A+B+A with value A gives A+B; a second removal gives B.
            remove {
                getArchiveHistoryEntryCompletedEventHandler current = this.getArchiveHistoryEntryCompletedField;
                getArchiveHistoryEntryCompletedEventHandler previous;
                do {
                    previous = current;
                    getArchiveHistoryEntryCompletedEventHandler updated = 
                            ((getArchiveHistoryEntryCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getArchiveHistoryEntryCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// getOldestAvailableVideoTimeCompletedField holds the chain for this event, starting out
        /// null until the first subscription.
        /// </summary>
        public event getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompleted {
            add {
                getOldestAvailableVideoTimeCompletedEventHandler current = this.getOldestAvailableVideoTimeCompletedField;
                getOldestAvailableVideoTimeCompletedEventHandler previous;
                do {
                    previous = current;
                    getOldestAvailableVideoTimeCompletedEventHandler updated = 
                            ((getOldestAvailableVideoTimeCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // The first subscription on an empty event stores value itself, because
                    // Combine(null, value) returns value without wrapping it.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getOldestAvailableVideoTimeCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removing the sole handler puts null back into the field rather than an empty chain.
            remove {
                getOldestAvailableVideoTimeCompletedEventHandler current = this.getOldestAvailableVideoTimeCompletedField;
                getOldestAvailableVideoTimeCompletedEventHandler previous;
                do {
                    previous = current;
                    getOldestAvailableVideoTimeCompletedEventHandler updated = 
                            ((getOldestAvailableVideoTimeCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getOldestAvailableVideoTimeCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Handlers for getVideoFilesCompleted are kept in getVideoFilesCompletedField.
        /// </summary>
        public event getVideoFilesCompletedEventHandler getVideoFilesCompleted {
            add {
                getVideoFilesCompletedEventHandler current = this.getVideoFilesCompletedField;
                getVideoFilesCompletedEventHandler previous;
                do {
                    previous = current;
                    getVideoFilesCompletedEventHandler updated = 
                            ((getVideoFilesCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // If two threads subscribe the same handler at once, both exchanges eventually
                    // commit, and the handler appears twice in the resulting chain.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getVideoFilesCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removal keeps the relative order of the remaining handlers, so invocation order
            // after an unsubscribe matches the original subscription order.
            remove {
                getVideoFilesCompletedEventHandler current = this.getVideoFilesCompletedField;
                getVideoFilesCompletedEventHandler previous;
                do {
                    previous = current;
                    getVideoFilesCompletedEventHandler updated = 
                            ((getVideoFilesCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getVideoFilesCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The chain for activateManualAlarmOutputCompleted lives in
        /// activateManualAlarmOutputCompletedField.
        /// </summary>
        public event activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompleted {
            add {
                activateManualAlarmOutputCompletedEventHandler current = this.activateManualAlarmOutputCompletedField;
                activateManualAlarmOutputCompletedEventHandler previous;
                do {
                    previous = current;
                    activateManualAlarmOutputCompletedEventHandler updated = 
                            ((activateManualAlarmOutputCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Retries stop as soon as one exchange finds the field still equal to
                    // previous; there is no retry limit.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.activateManualAlarmOutputCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Unsubscribing changes only activateManualAlarmOutputCompletedField;
            // deactivateManualAlarmOutputCompleted keeps its own handlers.
            remove {
                activateManualAlarmOutputCompletedEventHandler current = this.activateManualAlarmOutputCompletedField;
                activateManualAlarmOutputCompletedEventHandler previous;
                do {
                    previous = current;
                    activateManualAlarmOutputCompletedEventHandler updated = 
                            ((activateManualAlarmOutputCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.activateManualAlarmOutputCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// deactivateManualAlarmOutputCompletedField holds this event's subscribers.
        /// </summary>
        public event deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompleted {
            add {
                deactivateManualAlarmOutputCompletedEventHandler current = this.deactivateManualAlarmOutputCompletedField;
                deactivateManualAlarmOutputCompletedEventHandler previous;
                do {
                    previous = current;
                    deactivateManualAlarmOutputCompletedEventHandler updated = 
                            ((deactivateManualAlarmOutputCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // When the field is A and no other thread interferes, the exchange stores
                    // A+value on the first pass and returns A, which ends the loop.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.deactivateManualAlarmOutputCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Remove(A, B) with B absent returns A, so the exchange rewrites A and the loop exits.
            remove {
                deactivateManualAlarmOutputCompletedEventHandler current = this.deactivateManualAlarmOutputCompletedField;
                deactivateManualAlarmOutputCompletedEventHandler previous;
                do {
                    previous = current;
                    deactivateManualAlarmOutputCompletedEventHandler updated = 
                            ((deactivateManualAlarmOutputCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.deactivateManualAlarmOutputCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// Handlers for startAudioTestToneCompleted are held in startAudioTestToneCompletedField.
        /// </summary>
        public event startAudioTestToneCompletedEventHandler startAudioTestToneCompleted {
            add {
                startAudioTestToneCompletedEventHandler current = this.startAudioTestToneCompletedField;
                startAudioTestToneCompletedEventHandler previous;
                do {
                    previous = current;
                    startAudioTestToneCompletedEventHandler updated = 
                            ((startAudioTestToneCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // The chain that is published is fully built before the exchange, so no thread
                    // ever sees a partly updated chain in the field.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.startAudioTestToneCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // If a remove races an add of a different handler, both changes survive, because the
            // loser rebuilds from the winner's chain.
            remove {
                startAudioTestToneCompletedEventHandler current = this.startAudioTestToneCompletedField;
                startAudioTestToneCompletedEventHandler previous;
                do {
                    previous = current;
                    startAudioTestToneCompletedEventHandler updated = 
                            ((startAudioTestToneCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.startAudioTestToneCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// stopAudioTestToneCompletedField holds the subscribers, separate from
        /// startAudioTestToneCompletedField.
        /// </summary>
        public event stopAudioTestToneCompletedEventHandler stopAudioTestToneCompleted {
            add {
                stopAudioTestToneCompletedEventHandler current = this.stopAudioTestToneCompletedField;
                stopAudioTestToneCompletedEventHandler previous;
                do {
                    previous = current;
                    stopAudioTestToneCompletedEventHandler updated = 
                            ((stopAudioTestToneCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // Once the exchange commits, this thread does not reread the field, so any
                    // later change by another thread is left in place.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.stopAudioTestToneCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // After the last handler is removed, the field reads null, the same as an event with
            // no subscribers.
            remove {
                stopAudioTestToneCompletedEventHandler current = this.stopAudioTestToneCompletedField;
                stopAudioTestToneCompletedEventHandler previous;
                do {
                    previous = current;
                    stopAudioTestToneCompletedEventHandler updated = 
                            ((stopAudioTestToneCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.stopAudioTestToneCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// The handler chain for getAnalyticsFilterCompleted lives in
        /// getAnalyticsFilterCompletedField.
        /// </summary>
        public event getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompleted {
            add {
                getAnalyticsFilterCompletedEventHandler current = this.getAnalyticsFilterCompletedField;
                getAnalyticsFilterCompletedEventHandler previous;
                do {
                    previous = current;
                    getAnalyticsFilterCompletedEventHandler updated = 
                            ((getAnalyticsFilterCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // If value is already the last entry in the chain, the add still appends a
                    // second copy of it.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getAnalyticsFilterCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Unsubscribing removes only the most recently added matching entry.
            remove {
                getAnalyticsFilterCompletedEventHandler current = this.getAnalyticsFilterCompletedField;
                getAnalyticsFilterCompletedEventHandler previous;
                do {
                    previous = current;
                    getAnalyticsFilterCompletedEventHandler updated = 
                            ((getAnalyticsFilterCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.getAnalyticsFilterCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
        
        /// <summary>
        /// setAnalyticsFilterCompletedField holds this event's subscribers and follows the same
        /// compare-and-swap accessors as every other event here.
        /// </summary>
        public event setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompleted {
            add {
                setAnalyticsFilterCompletedEventHandler current = this.setAnalyticsFilterCompletedField;
                setAnalyticsFilterCompletedEventHandler previous;
                do {
                    previous = current;
                    setAnalyticsFilterCompletedEventHandler updated = 
                            ((setAnalyticsFilterCompletedEventHandler)(System.Delegate.Combine(previous, value)));
                    // With chain A and value B and no contention, the exchange stores A+B on the
                    // first pass.
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setAnalyticsFilterCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
            // Removing B from A+B stores A, and a second removal of B changes nothing.
            remove {
                setAnalyticsFilterCompletedEventHandler current = this.setAnalyticsFilterCompletedField;
                setAnalyticsFilterCompletedEventHandler previous;
                do {
                    previous = current;
                    setAnalyticsFilterCompletedEventHandler updated = 
                            ((setAnalyticsFilterCompletedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = 
                            System.Threading.Interlocked.CompareExchange(ref this.setAnalyticsFilterCompletedField, updated, previous);
                }
                while (((object)current != (object)previous));
            }
        }
    }
}
