/*
 * Event signatures shared across the client. Most that report gateway traffic take the
 * TurboVUi_Gateway_Client that raised them as the first argument, so one handler can serve several
 * connections; those about local radio state, display or playback take only the changed values.
 */
using System;

namespace TurboVUi
{
    public delegate void OnARSDataMsgDel(TurboVUi_Gateway_Client sender, ARSDataMsg msg);
    /// <summary>
    /// Carries only the tmsid and a success flag, not the text; the tmsid and text together come
    /// with OnSentTextMessageDel.
    /// </summary>
    public delegate void OnAckTextMessageDel(TurboVUi_Gateway_Client sender, UInt16 tmsid, bool success);
    public delegate void OnArrayListChangeDel(ArrayListEx arrayList);
    public delegate void OnAudioStreamDataDel(TurboVUi_Gateway_Client sender, AudioStreamDataMsg msg);
    public delegate void OnCallAlertDel(TurboVUi_Gateway_Client sender, User user);
    /// <summary>
    /// Passes both ends of the call as User values, plus a separate numeric group and a priority
    /// byte.
    /// </summary>
    public delegate void OnCallStatusChangeDel(TurboVUi_Gateway_Client client, CALL_DIRECTION dir, User toUser, User fromUser, uint group, byte priority);
    public delegate void OnChangeUserStatusDel(TurboVUi_Gateway_Client client, UserAvailabilityStruct status, bool isCurrent);
    public delegate void OnChannelZoneNameUpdateDel(Zone[] zones);
    public delegate void OnChannelZoneStateChangeDel(ushort chan, ushort zone, CHANNEL_TYPE type);
    public delegate void OnConnectDel(TurboVUi_Gateway_Client client, LoginReply reply);
    public delegate void OnDisconnectDel(TurboVUi_Gateway_Client client, bool trialExpired);
    public delegate void OnDisplayChangeDel(RadioDisplayLineMsg[] lines);
    public delegate void OnEmergencyReceiveDel(TurboVUi_Gateway_Client sender, User user);
    public delegate void OnEmergencyStateChangeDel(bool enabled);
    public delegate void OnEndCallStatsDel(TurboVUi_Gateway_Client sender, CallStatsMsg msg);
    public delegate void OnExitCallAlertDel();
    public delegate void OnGPSDataMsgDel(TurboVUi_Gateway_Client sender, GPSDataMsg msg);
    public delegate void OnGatewayNameUpdateDel(string name);
    /// <summary>
    /// Delivers a batch of events at once, with searchForward giving the direction the batch
    /// belongs to.
    /// </summary>
    public delegate void OnGetPreviosHistoryEventsDel(HistoryEvent[] historyEvents, bool searchForward);
    /// <summary>
    /// Play state and position arrive together, so one event covers both start or stop and position
    /// updates.
    /// </summary>
    public delegate void OnHistoryAudioFileStateChangeDel(bool isPlaying, float pos);
    public delegate void OnHistoryEventDel(TurboVUi_Gateway_Client sender, HistoryEvent historyEvent);
    public delegate void OnHistoryEventV2Del(TurboVUi_Gateway_Client sender, HistoryEventV2 historyEvent);
    public delegate void OnImmediateLocationResponseDel(TurboVUi_Gateway_Client sender, ImmediateLocationResponseMsg msg);
    /// <summary>
    /// Takes an enum from mototrbo_lib.XCMP directly, as OnPwrStateChangeDel does, so handlers
    /// depend on that library's types.
    /// </summary>
    public delegate void OnIndicatorUpdateDel(mototrbo_lib.XCMP.INDICATOR_ID id, byte state);
    public delegate void OnMonitorStateChangeDel(bool enabled);
    public delegate void OnNotifyMessageDel(TurboVUi_Gateway_Client sender, string msg);
    public delegate void OnPatchUpdatedDel(TurboVUi_Gateway_Client client, UInt64 patchId, string[] connections);
    public delegate void OnPingReplyDel(TimeSpan elapsed);
    public delegate void OnPwrStateChangeDel(mototrbo_lib.XCMP.XCMP_PWR_LEVEL level);
    public delegate void OnReceiveAudioDataDel(AudioStreamDataMsg msg);
    public delegate void OnReceiveLocationDel(TurboVUi_Gateway_Client sender, LocationMsg msg);
    public delegate void OnReceiveTelemetryDel(TurboVUi_Gateway_Client sender, TelemetryMsg msg);
    /// <summary>
    /// A received text names one user and a timestamp; the sent form below names both users and
    /// adds the tmsid.
    /// </summary>
    public delegate void OnReceiveTextMessageDel(TurboVUi_Gateway_Client sender, User user, string text, DateTime dt);
    public delegate void OnRemoteCheckRadioResponseDel(User fromUser, bool success);
    public delegate void OnRemoveHistoryEventDel(HistoryEvent historyEvent);
    public delegate void OnRxAudioStreamBeginDel(TurboVUi_Gateway_Client sender, AudioStreamBeginMsg msg);
    public delegate void OnRxAudioStreamEndDel(TurboVUi_Gateway_Client sender, AudioStreamEndMsg msg);
    public delegate void OnScanStateChangeDel(bool enabled);
    /// <summary>
    /// The only signature here whose sender is a UI control rather than a gateway client.
    /// </summary>
    public delegate void OnSelectedItemChangeDel(TurboVUi_User_Combobox sender);
    public delegate void OnSendAudioDataDel(AudioStreamDataMsg msg);
    public delegate void OnSentTextMessageDel(TurboVUi_Gateway_Client sender, User fromUser, User toUser, UInt16 tmsid, string text, DateTime dt);
    public delegate void OnTelemetryEventV2Del(TurboVUi_Gateway_Client sender, TelemetryHistoryEventV2 telemetryEvent);
    public delegate void OnTransmitStatusChangeDel(TRANSMIT_STATUS_CHANGE status);
    /// <summary>
    /// Progress and an Exception share one signature, so a handler has to look at both.
    /// </summary>
    public delegate void OnUpgradeServerDel(TurboVUi_Gateway_Client sender, float progress, Exception exception);
}
