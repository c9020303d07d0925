using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// The HUD's coin counter. The first one to wake is the Instance that coin pickups report to;
    /// a screen with its own counter (the costume shop) swaps itself in and back. Picked-up coins
    /// show as a flyoff beside the count; a purchase runs one flyoff from start to end instead.
    /// </summary>
    public class UiPlayerCoinDisplay : MonoBehaviour
    {
        [SerializeField] private TMP_Text _countText;
        [SerializeField] private UICoinFlyoff _flyoff;

        public static UiPlayerCoinDisplay Instance { get; private set; }

        public int DisplayedCount { get; private set; }

        private void Awake()
        {
            if (Instance == null)
                Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Shows the new coin total on the current display; a pickup (not a purchase) also flies
        /// off its amount.
        /// </summary>
        public static void Show(int total, int delta, bool wasPurchase)
        {
            if (Instance == null)
                return;
            Instance.SetCount(total);
            if (!wasPurchase && delta != 0 && Instance._flyoff != null)
            {
                Instance._flyoff.ShowFlyoff(delta);
                Instance._flyoff.EndFlyoff();
            }
        }

        /// <summary>
        /// Makes another display the Instance, carrying the shown count over to it.
        /// </summary>
        public void SwapInstance(UiPlayerCoinDisplay other)
        {
            if (other == null)
                return;
            other.SetCount(DisplayedCount);
            Instance = other;
        }

        public void StartPurchaseFlyoff(int delta)
        {
            if (_flyoff != null)
                _flyoff.ShowFlyoff(delta);
        }

        public void EndPurchaseFlyoff()
        {
            if (_flyoff != null)
                _flyoff.EndFlyoff();
        }

        private void SetCount(int count)
        {
            DisplayedCount = count;
            if (_countText != null)
                _countText.text = count.ToString();
        }
    }
}
