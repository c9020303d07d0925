// Stand-in for Steamworks.CallResult<T>: receives the result of one asynchronous call when SteamAPI.RunCallbacks runs.
namespace Steamworks
{
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate _func;
        private SteamAPICall_t _call = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func) { _func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

        public bool IsActive() { return _call != SteamAPICall_t.Invalid; }

        /// <summary>Waits for the given call; its result is handed over once and then forgotten.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            _call = hAPICall;
            APIDispatchDelegate target = func ?? _func;
            SteamAPI.Await(hAPICall, (result, failure) =>
            {
                _call = SteamAPICall_t.Invalid;
                target?.Invoke((T)result, failure);
            });
        }
    }
}
