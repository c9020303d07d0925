// Stand-in for Wwise's AkCallbackInfo: what a callback is told about the event that raised it.
public class AkCallbackInfo
{
    public ulong gameObjID;
}
