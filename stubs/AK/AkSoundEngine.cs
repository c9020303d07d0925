// Stand-in for Wwise's AkSoundEngine: takes posted events, states, switches and RTPC values and keeps them.
// There is no sound data, so a posted event plays until the next audio render and then ends (raising its
// end-of-event callback); paused events wait until resumed. Bank loads complete at the next render.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    public delegate ulong GameObjectHashFunction(GameObject gameObject);

    // Maps a game object to the id the sound engine knows it by.
    public static GameObjectHashFunction GameObjectHash = go => go == null ? ulong.MaxValue : (ulong)go.GetInstanceID();

    class Playing
    {
        public uint PlayingId, EventId;
        public ulong GameObjectId;
        public uint Flags;
        public AkCallbackManager.EventCallback Callback;
        public object Cookie;
        public bool Paused;
    }

    static bool _initialized, _suspended;
    static uint _nextPlayingId;
    static readonly List<Playing> _playing = new List<Playing>();
    static readonly Dictionary<string, string> _states = new Dictionary<string, string>();
    static readonly Dictionary<(ulong, string), string> _switches = new Dictionary<(ulong, string), string>();
    static readonly Dictionary<(ulong, string), float> _rtpcs = new Dictionary<(ulong, string), float>();
    static readonly List<Action> _pendingRender = new List<Action>();
    static string _language = "English(US)";

    internal static void Init() { _initialized = true; _suspended = false; }

    internal static void Term()
    {
        _initialized = false;
        _playing.Clear(); _states.Clear(); _switches.Clear(); _rtpcs.Clear(); _pendingRender.Clear();
        AkBankManager.Clear();
    }

    // Runs something at the next audio render (used for bank loads).
    internal static void AtNextRender(Action action) { _pendingRender.Add(action); }

    public static bool IsInitialized() { return _initialized; }

    // Wwise ids are the 32-bit FNV-1 hash of the lower-case name.
    public static uint GetIDFromString(string in_pszString)
    {
        uint hash = 2166136261;
        foreach (char c in (in_pszString ?? string.Empty).ToLowerInvariant()) { hash *= 16777619; hash ^= (byte)c; }
        return hash;
    }

    static ulong Id(GameObject go) { return GameObjectHash(go); }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        if (!_initialized) return AK_INVALID_PLAYING_ID;
        var p = new Playing { PlayingId = ++_nextPlayingId, EventId = in_eventID, GameObjectId = Id(in_gameObjectID), Flags = in_uFlags, Callback = in_pfnCallback, Cookie = in_pCookie };
        _playing.Add(p);
        return p.PlayingId;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        return PostEvent(GetIDFromString(in_pszEventName), in_gameObjectID, 0, null, null);
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        return PostEvent(GetIDFromString(in_pszEventName), in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
    }

    // The engine's frame: every event that is not paused ends, raising its end-of-event callback if asked for.
    public static AKRESULT RenderAudio()
    {
        if (!_initialized) return AKRESULT.AK_Fail;
        if (_suspended) return AKRESULT.AK_Success;
        var pending = _pendingRender.ToArray();
        _pendingRender.Clear();
        foreach (var a in pending) a();
        foreach (var p in _playing.ToArray())
            if (!p.Paused) End(p);
        return AKRESULT.AK_Success;
    }

    static void End(Playing p)
    {
        if (!_playing.Remove(p)) return;
        if (p.Callback != null && (p.Flags & (uint)AkCallbackType.AK_EndOfEvent) != 0)
            p.Callback(p.Cookie, AkCallbackType.AK_EndOfEvent, new AkEventCallbackInfo { gameObjID = p.GameObjectId, playingID = p.PlayingId, eventID = p.EventId });
    }

    /// <summary>
    /// The argument is ignored, so rendering always stops while suspended; in Wwise, passing true
    /// keeps audio processing running during the suspension.
    /// </summary>
    public static AKRESULT Suspend(bool in_bRenderAnyway = false) { _suspended = true; return AKRESULT.AK_Success; }

    public static AKRESULT WakeupFromSuspend() { _suspended = false; return AKRESULT.AK_Success; }

    /// <summary>
    /// The transition duration and fade curve are ignored here, so Stop ends matching instances at
    /// once, where Wwise fades them out over the given milliseconds; Break and ReleaseEnvelope
    /// leave instances unchanged in this stub.
    /// </summary>
    public static AKRESULT ExecuteActionOnEvent(uint in_eventID, AkActionOnEventType in_ActionType, GameObject in_gameObjectID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
    {
        ulong id = Id(in_gameObjectID);
        foreach (var p in _playing.ToArray())
        {
            if (p.EventId != in_eventID || (in_gameObjectID != null && p.GameObjectId != id)) continue;
            if (in_ActionType == AkActionOnEventType.AkActionOnEventType_Pause) p.Paused = true;
            else if (in_ActionType == AkActionOnEventType.AkActionOnEventType_Resume) p.Paused = false;
            else if (in_ActionType == AkActionOnEventType.AkActionOnEventType_Stop) End(p);
        }
        return AKRESULT.AK_Success;
    }

    /// <summary>
    /// The transition duration is ignored and the instance ends immediately, where Wwise fades it
    /// out over that many milliseconds.
    /// </summary>
    public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration = 0)
    {
        foreach (var p in _playing.ToArray()) if (p.PlayingId == in_playingID) End(p);
    }

    public static void StopAll() { foreach (var p in _playing.ToArray()) End(p); }

    public static void StopAll(GameObject in_gameObjectID)
    {
        ulong id = Id(in_gameObjectID);
        foreach (var p in _playing.ToArray()) if (p.GameObjectId == id) End(p);
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        if (!_initialized) return AKRESULT.AK_Fail;
        _states[in_pszStateGroup] = in_pszState;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        if (!_initialized) return AKRESULT.AK_Fail;
        _switches[(Id(in_gameObjectID), in_pszSwitchGroup)] = in_pszSwitchState;
        return AKRESULT.AK_Success;
    }

    // A null game object sets the value for every object.
    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID = null)
    {
        if (!_initialized) return AKRESULT.AK_Fail;
        if (in_gameObjectID == null) foreach (var key in new List<(ulong, string)>(_rtpcs.Keys)) if (key.Item2 == in_pszRtpcName) _rtpcs.Remove(key);
        _rtpcs[(in_gameObjectID == null ? ulong.MaxValue : Id(in_gameObjectID), in_pszRtpcName)] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetCurrentLanguage(string in_pszLanguageName)
    {
        if (string.IsNullOrEmpty(in_pszLanguageName)) return AKRESULT.AK_InvalidParameter;
        _language = in_pszLanguageName;
        return AKRESULT.AK_Success;
    }

    public static string GetCurrentLanguage() { return _language; }

    // ---- queries: what the engine holds ----

    // The value set on the object, else the global one. Returns AK_IDNotFound when nothing was set.
    public static AKRESULT GetRTPCValue(string in_pszRtpcName, GameObject in_gameObjectID, uint in_playingID, out float out_rValue, ref int io_rValueType)
    {
        if (in_gameObjectID != null && _rtpcs.TryGetValue((Id(in_gameObjectID), in_pszRtpcName), out out_rValue)) return AKRESULT.AK_Success;
        return _rtpcs.TryGetValue((ulong.MaxValue, in_pszRtpcName), out out_rValue) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT GetState(string in_pStateGroupName, out uint out_rState)
    {
        out_rState = _states.TryGetValue(in_pStateGroupName, out string s) ? GetIDFromString(s) : 0;
        return _states.ContainsKey(in_pStateGroupName) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT GetSwitch(string in_pstrSwitchGroupName, GameObject in_GameObj, out uint out_rSwitchState)
    {
        bool found = _switches.TryGetValue((Id(in_GameObj), in_pstrSwitchGroupName), out string s);
        out_rSwitchState = found ? GetIDFromString(s) : 0;
        return found ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    // Fills the playing ids of the object (all objects when null); io_ruNumIDs is the count found.
    public static AKRESULT GetPlayingIDsFromGameObject(GameObject in_GameObjId, ref uint io_ruNumIDs, uint[] out_aPlayingIDs)
    {
        ulong id = Id(in_GameObjId);
        uint n = 0;
        foreach (var p in _playing)
            if (in_GameObjId == null || p.GameObjectId == id) { if (out_aPlayingIDs != null && n < out_aPlayingIDs.Length) out_aPlayingIDs[n] = p.PlayingId; n++; }
        io_ruNumIDs = n;
        return AKRESULT.AK_Success;
    }

    // An event is found when a loaded bank holds it; the stand-in's banks list no audio objects.
    public static AKRESULT QueryAudioObjectIDs(uint in_eventID, ref uint io_ruNumItems, AkObjectInfo[] out_aObjectInfos)
    {
        io_ruNumItems = 0;
        return AkBankManager.HoldsEvent(in_eventID) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static uint GetEventIDFromPlayingID(uint in_playingID)
    {
        foreach (var p in _playing) if (p.PlayingId == in_playingID) return p.EventId;
        return 0;
    }
}
