// Stand-in for Steamworks.Callback<T>: a listener for a Steam broadcast callback, called from SteamAPI.RunCallbacks.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamAPI.Listen(typeof(T), value => callback._func((T)value));
            return callback;
        }
    }
}
