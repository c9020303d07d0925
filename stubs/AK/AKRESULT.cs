// Stand-in for Wwise's AKRESULT: the result codes of sound-engine calls.
public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_PartialSuccess = 3,
    AK_NotCompatible = 4,
    AK_AlreadyConnected = 5,
    AK_InvalidParameter = 31,
    AK_IDNotFound = 15,
    AK_BankAlreadyLoaded = 46,
}
