// Stand-in for Wwise's AkCallbackType: the kinds of callback a posted event can ask for.
[System.Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_EndOfDynamicSequenceItem = 0x0002,
    AK_Marker = 0x0004,
    AK_Duration = 0x0008,
    AK_MusicSyncBeat = 0x0100,
    AK_MusicSyncBar = 0x0200,
    AK_MusicSyncEntry = 0x0400,
    AK_MusicSyncExit = 0x0800,
    AK_MusicSyncGrid = 0x1000,
    AK_MusicSyncUserCue = 0x2000,
    AK_MusicSyncPoint = 0x4000,
    AK_MusicSyncAll = 0x7f00,
}
