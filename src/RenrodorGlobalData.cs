/*
 * Holds process-wide static state for the client: two interface references that start out null,
 * and five tables mapping state enums to color pairs. Each lookup method checks its table and
 * returns the stored entry, or builds a black pair with an empty background when the key is
 * absent. All tables are public static fields, so any code can add, replace or remove entries, and
 * every lookup reads whatever the table holds at call time. No instance is needed, and no call
 * order is imposed beyond assigning the interface fields before use.
 */
namespace TorneLio
{
    using static TorneLio.RenrodorApplicationClientBase;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Every member is static, so one copy of this state is shared by the whole process.
    /// </summary>
    public class RenrodorGlobalData
    {
        /// <summary>
        /// Starts null and nothing here assigns it, so readers must check for null until some code
        /// sets it.
        /// </summary>
        public static IRenrodorFormInterface form__ = null;

        /// <summary>
        /// Also starts null and is never set in this class; the same null check applies.
        /// </summary>
        public static IRenrodorCTIInterface cti_interface__ = null;

        /// <summary>
        /// Each RenrodorStateColor entry is a pair of colors. Judging from the entries, the first
        /// looks like the text color and the second the background, where Color.Empty means no
        /// fill. The tables are public and mutable, so changes affect every reader.
        /// </summary>
        public static Dictionary<CallState, RenrodorStateColor> callStateColors__ = new Dictionary<CallState, RenrodorStateColor>()
        {
            {CallState.bridged, new RenrodorStateColor(Color.Black, Color.Cyan)},
            {CallState.busy, new RenrodorStateColor(Color.White, Color.Purple)},
            {CallState.conferenced, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.connected, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.dialing, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.dialtone, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.error, new RenrodorStateColor(Color.White, Color.Purple)},
            {CallState.hold, new RenrodorStateColor(Color.White, Color.Red)},
            {CallState.idle, new RenrodorStateColor(Color.Black, Color.Empty)},
            {CallState.proceeding, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.ring, new RenrodorStateColor(Color.Black, Color.Yellow)},
            {CallState.ringback, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {CallState.soft_hold, new RenrodorStateColor(Color.White, Color.Red)},
            {CallState.unknown, new RenrodorStateColor(Color.White, Color.Empty)}
        };

        /// <summary>
        /// Covers the same nine lamp states that the lamp message builder encodes. Wink and flutter
        /// share white on red, while off and unknown leave the background empty.
        /// </summary>
        public static Dictionary<LampState, RenrodorStateColor> lampStateColors__ = new Dictionary<LampState, RenrodorStateColor>()
        {
            {LampState.broken_flutter, new RenrodorStateColor(Color.White, Color.Purple)},
            {LampState.flash, new RenrodorStateColor(Color.Black, Color.Yellow)},
            {LampState.flutter, new RenrodorStateColor(Color.White, Color.Red)},
            {LampState.inverted_wink, new RenrodorStateColor(Color.Black, Color.Salmon)},
            {LampState.inverted_flash, new RenrodorStateColor(Color.Black, Color.Cyan)},
            {LampState.off, new RenrodorStateColor(Color.Black, Color.Empty)},
            {LampState.steady, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {LampState.unknown, new RenrodorStateColor(Color.White, Color.Empty)},
            {LampState.wink, new RenrodorStateColor(Color.White, Color.Red)}
        };

        /// <summary>
        /// Disconnected and reconnecting share white on red, so only the connected state shows
        /// green.
        /// </summary>
        public static Dictionary<ConnestionStatus, RenrodorStateColor> connectionStatusColors__ = new Dictionary<ConnestionStatus, RenrodorStateColor>()
        {
            {ConnestionStatus.disconnected, new RenrodorStateColor(Color.White, Color.Red)},
            {ConnestionStatus.connected, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {ConnestionStatus.reconnecting, new RenrodorStateColor(Color.White, Color.Red)},
        };

        /// <summary>
        /// Only established maps to black on light green; every other listed session state gets
        /// white on red, so the colors separate a working session from all others.
        /// </summary>
        public static Dictionary<ApplicationSessionState, RenrodorStateColor> sessionStatusColors__ = new Dictionary<ApplicationSessionState, RenrodorStateColor>()
        {
            {ApplicationSessionState.established, new RenrodorStateColor(Color.Black, Color.LightGreen)},
            {ApplicationSessionState.failed, new RenrodorStateColor(Color.White, Color.Red)},
            {ApplicationSessionState.outofservice, new RenrodorStateColor(Color.White, Color.Red)},
            {ApplicationSessionState.registering, new RenrodorStateColor(Color.White, Color.Red)},
            {ApplicationSessionState.starting, new RenrodorStateColor(Color.White, Color.Red)},
            {ApplicationSessionState.recovering, new RenrodorStateColor(Color.White, Color.Red)},
            {ApplicationSessionState.unknown, new RenrodorStateColor(Color.White, Color.Red)}
        };

        /// <summary>
        /// Error is the only message type with a filled background, red text on yellow; the other
        /// three change only the text color.
        /// </summary>
        public static Dictionary<MessageType, RenrodorStateColor> systemMessageColor__ = new Dictionary<MessageType, RenrodorStateColor>()
        {
            {MessageType.error_, new RenrodorStateColor(Color.Red, Color.Yellow)},
            {MessageType.warning_, new RenrodorStateColor(Color.DarkMagenta, Color.Empty)},
            {MessageType.normal_, new RenrodorStateColor(Color.Black, Color.Empty)},
            {MessageType.notification_, new RenrodorStateColor(Color.DarkGreen, Color.Empty)},
        };

        /// <summary>
        /// Checks the key first so a missing state never throws KeyNotFoundException. Example: if
        /// CallState.ring is removed from callStateColors__, CallStateColor(CallState.ring) returns
        /// black on Color.Empty instead of black on yellow.
        /// </summary>
        public static RenrodorStateColor CallStateColor(CallState callState)
        {
            if (callStateColors__.ContainsKey(callState))
            {
                return callStateColors__[callState];
            }
            else
            {
                // A new fallback pair is built on each miss and is not stored, so the table stays
                // unchanged.
                return new RenrodorStateColor(Color.Black, Color.Empty);
            }
        }

        /// <summary>
        /// Same pattern as CallStateColor: the table entry if present, otherwise black with an
        /// empty background.
        /// </summary>
        public static RenrodorStateColor LampStateColor(LampState lampState)
        {
            if (lampStateColors__.ContainsKey(lampState))
            {
                return lampStateColors__[lampState];
            }
            else
            {
                return new RenrodorStateColor(Color.Black, Color.Empty);
            }
        }

        /// <summary>
        /// A connection status absent from the table gets black on empty, not the red used for
        /// disconnected.
        /// </summary>
        public static RenrodorStateColor ConnectionStatusColor(ConnestionStatus status)
        {
            if (connectionStatusColors__.ContainsKey(status))
            {
                return connectionStatusColors__[status];
            }
            else
            {
                return new RenrodorStateColor(Color.Black, Color.Empty);
            }
        }

        /// <summary>
        /// An unlisted session state falls back to black on empty rather than the white on red
        /// given to the listed non-established states.
        /// </summary>
        public static RenrodorStateColor SessionStatusColor(ApplicationSessionState status)
        {
            if (sessionStatusColors__.ContainsKey(status))
            {
                return sessionStatusColors__[status];
            }
            else
            {
                return new RenrodorStateColor(Color.Black, Color.Empty);
            }
        }

        /// <summary>
        /// Same fallback; with the table as initialized, the four listed message types resolve to
        /// their own entries.
        /// </summary>
        public static RenrodorStateColor SystemMessageColor(MessageType messageType)
        {
            if (systemMessageColor__.ContainsKey(messageType))
            {
                return systemMessageColor__[messageType];
            }
            else
            {
                return new RenrodorStateColor(Color.Black, Color.Empty);
            }
        }
    }
}
