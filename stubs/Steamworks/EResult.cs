// Stand-in for Steamworks.EResult: result codes of Steam calls (the ones the stand-in reports).
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultFileNotFound = 9
    }
}
