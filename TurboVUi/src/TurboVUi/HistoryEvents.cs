/*
 * Serializable gateway records share a sender and a time through GWHistoryEvent, and the
 * subclasses add an audio stream id, text or a target user. Each client wrapper's constructor
 * accepts only its matching gateway type and keeps that same object in gwEvent, so readers reach
 * the record's fields through it. The V2 wrappers also copy the sender into their own user field
 * when they are constructed.
 */
using System;

// History events as the gateway keeps and sends them (GW*), and the client-side events that wrap
// them. A V2 event is not a kind of its V1 event: the client tells them apart with "is".
namespace TurboVUi
{
    /// <summary>
    /// user is who made the event (never null).
    /// </summary>
    [Serializable]
    public class GWHistoryEvent
    {
        public User user;
        /// <summary>
        /// None of the wrappers copies this time; readers take it from gwEvent.dateTime.
        /// </summary>
        public DateTime dateTime;
    }

    [Serializable]
    public class GWAudioHistoryEvent : GWHistoryEvent
    {
        /// <summary>
        /// AudioID compares by value through AudioID.Equals, so this id can be matched against the
        /// aid carried by other messages even after separate deserialization.
        /// </summary>
        public AudioID aid;
    }

    [Serializable]
    public class GWTextHistoryEvent : GWHistoryEvent
    {
        public string text;
    }

    [Serializable]
    public class GWCallAlertHistoryEvent : GWHistoryEvent
    {
    }

    [Serializable]
    public class GWEmergencyHistoryEvent : GWHistoryEvent
    {
    }

    /// <summary>
    /// toUser in the V2 events is never null.
    /// </summary>
    [Serializable]
    public class GWAudioHistoryEventV2 : GWHistoryEvent
    {
        public AudioID aid;
        public User toUser;
    }

    [Serializable]
    public class GWTextHistoryEventV2 : GWHistoryEvent
    {
        public string text;
        public User toUser;
    }

    [Serializable]
    public class GWCallAlertHistoryEventV2 : GWHistoryEvent
    {
        public User toUser;
    }

    [Serializable]
    public class GWEmergencyHistoryEventV2 : GWHistoryEvent
    {
    }

    [Serializable]
    public class GWGPSHistoryEventV2 : GWHistoryEvent
    {
    }

    [Serializable]
    public class GWTelemetryHistoryEventV2 : GWHistoryEvent
    {
    }

    public class HistoryEvent
    {
        /// <summary>
        /// Set once by the constructor; it holds the same object the caller passed in, not a copy.
        /// </summary>
        public GWHistoryEvent gwEvent;

        public HistoryEvent(GWHistoryEvent gwEvent)
        {
            this.gwEvent = gwEvent;
        }
    }

    public class HistoryEventV2 : HistoryEvent
    {
        /// <summary>
        /// Holds the same User object as gwEvent.user, taken once at construction, so reassigning
        /// gwEvent.user afterwards does not change this field.
        /// </summary>
        public User user;

        public HistoryEventV2(GWHistoryEvent gwEvent) : base(gwEvent)
        {
            // The base constructor has already stored gwEvent, and this line then reads
            // gwEvent.user, so a null gwEvent throws NullReferenceException here. The V1 wrappers
            // would simply store the null.
            user = gwEvent.user;
        }
    }

    public class AudioHistoryEvent : HistoryEvent
    {
        public AudioHistoryEvent(GWAudioHistoryEvent e) : base(e) { }
    }

    public class TextHistoryEvent : HistoryEvent
    {
        public TextHistoryEvent(GWTextHistoryEvent e) : base(e) { }
    }

    public class CallAlertHistoryEvent : HistoryEvent
    {
        public CallAlertHistoryEvent(GWCallAlertHistoryEvent e) : base(e) { }
    }

    public class EmergencyHistoryEvent : HistoryEvent
    {
        public EmergencyHistoryEvent(GWEmergencyHistoryEvent e) : base(e) { }
    }

    public class AudioHistoryEventV2 : HistoryEventV2
    {
        public AudioHistoryEventV2(GWAudioHistoryEventV2 e) : base(e) { }
    }

    public class TextHistoryEventV2 : HistoryEventV2
    {
        public TextHistoryEventV2(GWTextHistoryEventV2 e) : base(e) { }
    }

    public class CallAlertHistoryEventV2 : HistoryEventV2
    {
        public CallAlertHistoryEventV2(GWCallAlertHistoryEventV2 e) : base(e) { }
    }

    public class EmergencyHistoryEventV2 : HistoryEventV2
    {
        public EmergencyHistoryEventV2(GWEmergencyHistoryEventV2 e) : base(e) { }
    }

    public class GPSHistoryEventV2 : HistoryEventV2
    {
        public GPSHistoryEventV2(GWGPSHistoryEventV2 e) : base(e) { }
    }

    public class TelemetryHistoryEventV2 : HistoryEventV2
    {
        public TelemetryHistoryEventV2(GWTelemetryHistoryEventV2 e) : base(e) { }
    }
}
