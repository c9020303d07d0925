// Stand-in for Wwise's AkEventCallbackInfo: the event and playing instance a callback is about.
public class AkEventCallbackInfo : AkCallbackInfo
{
    public uint playingID;
    public uint eventID;
}
