/*
 * Turns native SimNet callbacks into ordinary .NET static events. Each public event keeps a
 * private multicast delegate. The first subscriber assigns a managed callback to the matching
 * SimNetDllImport member and registers that member with the native side. Removing the last
 * subscriber sets that member to null and registers null. When native code calls back, the
 * matching private method copies the delegate field, marshals the NMEA_MSG_T into an NmeaMessage,
 * and FireNmeaEvent hands one shared args object to every subscriber. AddressChanged follows the
 * same add/remove pattern but passes the raw address byte straight through.
 */
using System;

namespace Welmelio.SimNet {
    public static class SimnetMulticastEvents {
        public static event EventHandler<NmeaMessageEventArgs> FrameReceived {
            add {
                // Only the change from no subscribers to one registers the native callback. Later
                // adds just combine delegates, so registration happens once however many handlers
                // attach.
                if (_FrameReceived == null) {
                    _FrameReceived += value;
                    // The method group becomes a delegate stored in SimNetDllImport first, and
                    // that same member is then passed to the setter. What gets registered is
                    // therefore exactly what SimNetDllImport holds.
                    SimNetDllImport.FrameReceivedCallback = FrameReceivedCallback;
                    SimNetDllImport.SetFrameReceivedCallback(SimNetDllImport.FrameReceivedCallback);
                }
                else
                    _FrameReceived += value;
            }
            remove {
                // Removing a handler that was never added leaves the delegate unchanged. If the
                // field is already null, it stays null and the block below registers null again.
                _FrameReceived -= value;
                // Once the last handler is gone, the native callback is cleared, so native code
                // stops calling in until a new first subscriber arrives.
                if (_FrameReceived == null) {
                    SimNetDllImport.FrameReceivedCallback = null;
                    SimNetDllImport.SetFrameReceivedCallback(SimNetDllImport.FrameReceivedCallback);
                }
            }
        }

        /// <summary>
        /// Same pattern as FrameReceived, wired to the FrameSent member and setter.
        /// </summary>
        public static event EventHandler<NmeaMessageEventArgs> FrameSent {
            add {
                if (_FrameSent == null) {
                    _FrameSent += value;
                    SimNetDllImport.FrameSentCallback = FrameSentCallback;
                    SimNetDllImport.SetFrameSentCallback(SimNetDllImport.FrameSentCallback);
                }
                else
                    _FrameSent += value;
            }
            remove {
                _FrameSent -= value;
                if (_FrameSent == null) {
                    SimNetDllImport.FrameSentCallback = null;
                    SimNetDllImport.SetFrameSentCallback(SimNetDllImport.FrameSentCallback);
                }
            }
        }

        /// <summary>
        /// Same pattern, wired to the FastPacketReceived member and setter.
        /// </summary>
        public static event EventHandler<NmeaMessageEventArgs> FastPacketReceived {
            add {
                if (_FastPacketReceived == null) {
                    _FastPacketReceived += value;
                    SimNetDllImport.FastPacketReceivedCallback = FastPacketReceivedCallback;
                    SimNetDllImport.SetFastPacketReceivedCallback(SimNetDllImport.FastPacketReceivedCallback);
                }
                else
                    _FastPacketReceived += value;
            }
            remove {
                _FastPacketReceived -= value;
                if (_FastPacketReceived == null) {
                    SimNetDllImport.FastPacketReceivedCallback = null;
                    SimNetDllImport.SetFastPacketReceivedCallback(SimNetDllImport.FastPacketReceivedCallback);
                }
            }
        }

        public static event EventHandler<NmeaMessageEventArgs> FastPacketSent {
            add {
                if (_FastPacketSent == null) {
                    _FastPacketSent += value;
                    SimNetDllImport.FastPacketSentCallback = FastPacketSentCallback;
                    SimNetDllImport.SetFastPacketSentCallback(SimNetDllImport.FastPacketSentCallback);
                }
                else
                    _FastPacketSent += value;
            }
            remove {
                _FastPacketSent -= value;
                if (_FastPacketSent == null) {
                    SimNetDllImport.FastPacketSentCallback = null;
                    SimNetDllImport.SetFastPacketSentCallback(SimNetDllImport.FastPacketSentCallback);
                }
            }
        }

        /// <summary>
        /// The public name says MultiplePacket while the SimNetDllImport member and setter say
        /// MultiPacket. Renaming one side does not rename the other.
        /// </summary>
        public static event EventHandler<NmeaMessageEventArgs> MultiplePacketReceived {
            add {
                if (_MultiplePacketReceived == null) {
                    _MultiplePacketReceived += value;
                    SimNetDllImport.MultiPacketReceivedCallback = MultiplePacketReceivedCallback;
                    SimNetDllImport.SetMultiPacketReceivedCallback(SimNetDllImport.MultiPacketReceivedCallback);
                }
                else
                    _MultiplePacketReceived += value;
            }
            remove {
                _MultiplePacketReceived -= value;
                if (_MultiplePacketReceived == null) {
                    SimNetDllImport.MultiPacketReceivedCallback = null;
                    SimNetDllImport.SetMultiPacketReceivedCallback(SimNetDllImport.MultiPacketReceivedCallback);
                }
            }
        }

        public static event EventHandler<NmeaMessageEventArgs> MultiplePacketSent {
            add {
                if (_MultiplePacketSent == null) {
                    _MultiplePacketSent += value;
                    SimNetDllImport.MultiPacketSentCallback = MultiplePacketSentCallback;
                    SimNetDllImport.SetMultiPacketSentCallback(SimNetDllImport.MultiPacketSentCallback);
                }
                else
                    _MultiplePacketSent += value;
            }
            remove {
                _MultiplePacketSent -= value;
                if (_MultiplePacketSent == null) {
                    SimNetDllImport.MultiPacketSentCallback = null;
                    SimNetDllImport.SetMultiPacketSentCallback(SimNetDllImport.MultiPacketSentCallback);
                }
            }
        }

        /// <summary>
        /// SinglePacket events map onto the SingleFrame member and setter of SimNetDllImport.
        /// </summary>
        public static event EventHandler<NmeaMessageEventArgs> SinglePacketReceived {
            add {
                if (_SinglePacketReceived == null) {
                    _SinglePacketReceived += value;
                    SimNetDllImport.SingleFrameReceivedCallback = SinglePacketReceivedCallback;
                    SimNetDllImport.SetSingleFrameReceivedCallback(SimNetDllImport.SingleFrameReceivedCallback);
                }
                else
                    _SinglePacketReceived += value;
            }
            remove {
                _SinglePacketReceived -= value;
                if (_SinglePacketReceived == null) {
                    SimNetDllImport.SingleFrameReceivedCallback = null;
                    SimNetDllImport.SetSingleFrameReceivedCallback(SimNetDllImport.SingleFrameReceivedCallback);
                }
            }
        }

        public static event EventHandler<NmeaMessageEventArgs> SinglePacketSent {
            add {
                if (_SinglePacketSent == null) {
                    _SinglePacketSent += value;
                    SimNetDllImport.SingleFrameSentCallback = SinglePacketSentCallback;
                    SimNetDllImport.SetSingleFrameSentCallback(SimNetDllImport.SingleFrameSentCallback);
                }
                else
                    _SinglePacketSent += value;
            }
            remove {
                _SinglePacketSent -= value;
                if (_SinglePacketSent == null) {
                    SimNetDllImport.SingleFrameSentCallback = null;
                    SimNetDllImport.SetSingleFrameSentCallback(SimNetDllImport.SingleFrameSentCallback);
                }
            }
        }

        /// <summary>
        /// Uses the AddressChangedCallback delegate type rather than EventHandler, so subscribers
        /// receive only the address byte, with no sender or args.
        /// </summary>
        public static event AddressChangedCallback AddressChanged {
            add {
                if (_AddressChanged == null) {
                    _AddressChanged += value;
                    SimNetDllImport.AddressChangedCallback = AddressChangedHandler;
                    SimNetDllImport.SetAddressChangedCallback(SimNetDllImport.AddressChangedCallback);
                }
                else
                    _AddressChanged += value;
            }
            remove {
                _AddressChanged -= value;
                if (_AddressChanged == null) {
                    SimNetDllImport.AddressChangedCallback = null;
                    SimNetDllImport.SetAddressChangedCallback(SimNetDllImport.AddressChangedCallback);
                }
            }
        }

        /// <summary>
        /// Called from native code. Copying the field to a local means a remove that nulls
        /// _FrameReceived after the check cannot make the call below hit null. Marshalling only
        /// happens when someone is subscribed.
        /// </summary>
        private static void FrameReceivedCallback(ref NMEA_MSG_T frame) {
            var handler = _FrameReceived;
            if (handler != null)
            {
                // The native struct is converted to a managed NmeaMessage before any subscriber
                // sees it, so handlers never touch the NMEA_MSG_T itself.
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(frame));
            }
        }

        private static void FrameSentCallback(ref NMEA_MSG_T frame) {
            var handler = _FrameSent;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(frame));
            }
        }

        /// <summary>
        /// Same shape as FrameReceivedCallback, reading _FastPacketReceived.
        /// </summary>
        private static void FastPacketReceivedCallback(ref NMEA_MSG_T fastPacket) {
            var handler = _FastPacketReceived;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(fastPacket));
            }
        }

        private static void FastPacketSentCallback(ref NMEA_MSG_T fastPacket) {
            var handler = _FastPacketSent;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(fastPacket));
            }
        }

        /// <summary>
        /// Same shape, reading _MultiplePacketReceived, the field the MultiplePacketReceived add
        /// accessor fills.
        /// </summary>
        private static void MultiplePacketReceivedCallback(ref NMEA_MSG_T multiPacket) {
            var handler = _MultiplePacketReceived;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(multiPacket));
            }
        }

        private static void MultiplePacketSentCallback(ref NMEA_MSG_T multiPacket) {
            var handler = _MultiplePacketSent;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(multiPacket));
            }
        }

        /// <summary>
        /// Same shape, reading _SinglePacketReceived.
        /// </summary>
        private static void SinglePacketReceivedCallback(ref NMEA_MSG_T singlePacket) {
            var handler = _SinglePacketReceived;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(singlePacket));
            }
        }

        private static void SinglePacketSentCallback(ref NMEA_MSG_T singlePacket) {
            var handler = _SinglePacketSent;
            if (handler != null)
            {
                FireNmeaEvent(handler, SimNetDllImport.MarshalNMEA_MSG_T(singlePacket));
            }
        }

        /// <summary>
        /// The address byte is forwarded unchanged with no marshalling. The local copy guards
        /// against a concurrent final remove, as in the NMEA callbacks.
        /// </summary>
        private static void AddressChangedHandler(byte nmea2KAddress) {
            var handler = _AddressChanged;
            if (handler != null)
                handler(nmea2KAddress);
        }

        /// <summary>
        /// Walks the invocation list explicitly instead of invoking the multicast delegate
        /// directly. Each subscriber is called in list order with a null sender, since the events
        /// are static. An exception thrown by one subscriber propagates out of the loop, and later
        /// subscribers are not called for that message.
        /// </summary>
        private static void FireNmeaEvent(EventHandler<NmeaMessageEventArgs> eventType, NmeaMessage data) {
            // The list is a snapshot taken now. Handlers added or removed while the loop runs do
            // not change who receives this message.
            var delegates = eventType.GetInvocationList();

            // One args object is built per callback and shared by all subscribers, so they all see
            // the same NmeaMessage instance. With two subscribers, both receive the same e.
            var e = new NmeaMessageEventArgs(data);

            // Each entry came from eventType, so the foreach cast to
            // EventHandler<NmeaMessageEventArgs> matches every element.
            foreach (EventHandler<NmeaMessageEventArgs> receiver in delegates)
                receiver(null, e);
        }

        /// <summary>
        /// The backing delegates. Null means no subscribers, and the accessors rely on that null
        /// state to decide when to register or clear the native callback.
        /// </summary>
        private static EventHandler<NmeaMessageEventArgs> _FrameSent;
        private static EventHandler<NmeaMessageEventArgs> _FrameReceived;
        private static EventHandler<NmeaMessageEventArgs> _FastPacketReceived;
        private static EventHandler<NmeaMessageEventArgs> _FastPacketSent;
        private static EventHandler<NmeaMessageEventArgs> _MultiplePacketReceived;
        private static EventHandler<NmeaMessageEventArgs> _MultiplePacketSent;
        private static EventHandler<NmeaMessageEventArgs> _SinglePacketReceived;
        private static EventHandler<NmeaMessageEventArgs> _SinglePacketSent;
        /// <summary>
        /// Backs AddressChanged. It follows the same null-means-unregistered rule as the NMEA
        /// fields above.
        /// </summary>
        private static AddressChangedCallback _AddressChanged;
    }

    /// <summary>
    /// Carries one marshalled NmeaMessage to event subscribers. The message is set only in the
    /// constructor and exposed read-only.
    /// </summary>
    public class NmeaMessageEventArgs : EventArgs {
        #region Properties
        public NmeaMessage Message {
            get { return _message; }
        }
        #endregion

        /// <summary>
        /// Stores the given reference as is. A null message is not rejected and would reach
        /// subscribers as null.
        /// </summary>
        public NmeaMessageEventArgs(NmeaMessage newMessage) {
            _message = newMessage;
        }

        private NmeaMessage _message;
    }
}
