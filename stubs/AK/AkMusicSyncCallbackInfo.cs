// Stand-in for Wwise's AkMusicSyncCallbackInfo: the music position a music-sync callback is about.
public class AkMusicSyncCallbackInfo : AkEventCallbackInfo
{
    public float segmentInfo_fBeatDuration;
    public float segmentInfo_fBarDuration;
    public float segmentInfo_fGridDuration;
    public string userCueName;
}
