// Stand-in for AK.Wwise.Bank: a sound bank picked in the inspector, loaded through the bank manager.
using System;

namespace AK.Wwise
{
    [Serializable]
    public class Bank
    {
        public string name = string.Empty;

        public uint ID { get { return AkSoundEngine.GetIDFromString(name); } }

        public void Load(bool decodeBank = false, bool saveDecodedBank = false) { AkBankManager.LoadBank(name, decodeBank, saveDecodedBank); }

        public void LoadAsync(AkCallbackManager.BankCallback callback = null) { AkBankManager.LoadBankAsync(name, callback); }

        public void Unload() { AkBankManager.UnloadBank(name); }
    }
}
