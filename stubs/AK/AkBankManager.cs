// Stand-in for Wwise's AkBankManager: keeps which sound banks are loaded, loading or failed. A bank load
// asked for asynchronously finishes at the next audio render.
using System.Collections.Generic;

public static class AkBankManager
{
    enum BankState { Loading, Loaded, Error }

    static readonly Dictionary<string, BankState> _banks = new Dictionary<string, BankState>();

    internal static void Clear() { _banks.Clear(); }

    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        _banks[name] = AkSoundEngine.IsInitialized() ? BankState.Loaded : BankState.Error;
    }

    // The callback, if any, gets the bank's id and the result once the load completes.
    public static void LoadBankAsync(string name, AkCallbackManager.BankCallback callback = null)
    {
        if (_banks.TryGetValue(name, out var state) && state != BankState.Error) return;
        if (!AkSoundEngine.IsInitialized())
        {
            _banks[name] = BankState.Error;
            return;
        }
        _banks[name] = BankState.Loading;
        AkSoundEngine.AtNextRender(() =>
        {
            if (!_banks.ContainsKey(name)) return;
            _banks[name] = BankState.Loaded;
            if (callback != null) callback(AkSoundEngine.GetIDFromString(name), System.IntPtr.Zero, AKRESULT.AK_Success, 0, null);
        });
    }

    public static void UnloadBank(string name) { _banks.Remove(name); }

    public static bool IsBankLoaded(string name) { return _banks.TryGetValue(name, out var s) && s == BankState.Loaded; }

    public static bool IsBankLoading(string name) { return _banks.TryGetValue(name, out var s) && s == BankState.Loading; }

    public static bool IsBankLoadedOrError(string name) { return _banks.TryGetValue(name, out var s) && s != BankState.Loading; }
}
