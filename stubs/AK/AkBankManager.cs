// Stand-in for Wwise's AkBankManager: keeps which sound banks are loaded, loading or failed, and the events they
// hold. A bank load asked for asynchronously finishes at the next audio render. A bank is read from
// <StreamingAssets>/Audio/<name>.bnk, here a text file of its event names, one a line; without a file it holds none.
using System.Collections.Generic;
using System.IO;

public static class AkBankManager
{
    enum BankState { Loading, Loaded, Error }

    static readonly Dictionary<string, BankState> _banks = new Dictionary<string, BankState>();
    static readonly Dictionary<string, HashSet<uint>> _events = new Dictionary<string, HashSet<uint>>();

    internal static void Clear() { _banks.Clear(); _events.Clear(); }

    static void ReadEvents(string name)
    {
        string path = Path.Combine(UnityEngine.Application.streamingAssetsPath, "Audio", name + ".bnk");
        var events = new HashSet<uint>();
        if (File.Exists(path)) foreach (string line in File.ReadAllLines(path)) events.Add(AkSoundEngine.GetIDFromString(line.Trim()));
        _events[name] = events;
    }

    internal static bool HoldsEvent(uint eventId)
    {
        foreach (var bank in _events) if (IsBankLoaded(bank.Key) && bank.Value.Contains(eventId)) return true;
        return false;
    }

    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        _banks[name] = AkSoundEngine.IsInitialized() ? BankState.Loaded : BankState.Error;
        ReadEvents(name);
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
            ReadEvents(name);
            if (callback != null) callback(AkSoundEngine.GetIDFromString(name), System.IntPtr.Zero, AKRESULT.AK_Success, 0, null);
        });
    }

    public static void UnloadBank(string name) { _banks.Remove(name); _events.Remove(name); }

    public static bool IsBankLoaded(string name) { return _banks.TryGetValue(name, out var s) && s == BankState.Loaded; }

    public static bool IsBankLoading(string name) { return _banks.TryGetValue(name, out var s) && s == BankState.Loading; }

    public static bool IsBankLoadedOrError(string name) { return _banks.TryGetValue(name, out var s) && s != BankState.Loading; }
}
