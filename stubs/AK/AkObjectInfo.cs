// Stand-in for Wwise's AkObjectInfo: an audio object that an event plays (the stand-in's banks list none).
public class AkObjectInfo
{
}
