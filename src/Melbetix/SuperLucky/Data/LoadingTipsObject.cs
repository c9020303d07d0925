/*
 * Hands out loading-screen tips in shuffled order from an asset. GetNextTip walks a shuffled copy
 * of _tips and reshuffles once it passes the end. It resolves each tip's ImageId to a sprite in
 * _tipImages, and a tip with a bad image id or empty text yields null.
 */
using System.Collections.Generic;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Data
{
    public class TipInfo
    {
        public Sprite Image;
        public string LocIDText;
    }

    [CreateAssetMenu]
    public class LoadingTips : ScriptableObject
    {
        [SerializeField] private List<Sprite> _tipImages = new List<Sprite>();

        [SerializeField] private List<LoadingTipItem> _tips = new List<LoadingTipItem>();
        private readonly List<LoadingTipItem> _shuffledTips = new List<LoadingTipItem>();
        private int _nextIndex = -1;

        /// <summary>
        /// The copy is rebuilt from _tips only when the counts differ; otherwise the current order
        /// is shuffled again in place. Going down from the last position, each one swaps with a
        /// lower index, since the int overload of Random.Range excludes its upper bound.
        /// </summary>
        private void Shuffle()
        {
            if (_shuffledTips.Count != _tips.Count)
            {
                _shuffledTips.Clear();
                _shuffledTips.AddRange(_tips);
            }

            for (int index = _shuffledTips.Count - 1; index > 0; --index)
            {
                int next = UnityEngine.Random.Range(0, index);
                var item = _shuffledTips[index];
                _shuffledTips[index] = _shuffledTips[next];
                _shuffledTips[next] = item;
            }
        }

        public int GetTotalTipsCount()
        {
            return _tips.Count;
        }

        public void ForceShuffle()
        {
            // Only resets the cursor, so the next GetNextTip starts again from the first tip of
            // the current order.
            _nextIndex = -1;
        }

        public TipInfo GetNextTip()
        {
            if (_shuffledTips.Count <= 0)
            {
                Shuffle();
            }

            if (_shuffledTips.Count <= 0)
            {
                return null;
            }

            _nextIndex++;
            if (_nextIndex >= _shuffledTips.Count)
            {
                Shuffle();
                _nextIndex = 0;
            }

            LoadingTipItem item = _shuffledTips[_nextIndex];
            // _nextIndex has already advanced, so after this null the next call moves past the bad
            // tip; for example, with 3 images, an ImageId of 3 fails this check.
            if ((int) item.ImageId < 0 || ((int) item.ImageId) >= _tipImages.Count)
            {
                DebugPlayful.LogErrorFormat("Loading tip - Invalid image index at index: {0}",_nextIndex);
                return null;
            }

            var tipInfo = new TipInfo()
            {
                LocIDText = item.LocIDText,
                Image = _tipImages[(int)item.ImageId]
            };

            if (string.IsNullOrEmpty(item.LocIDText))
            {
                DebugPlayful.LogErrorFormat("Loading tip - Invalid data at index: {0}",_nextIndex);
                return null;
            }

            return tipInfo;
        }
    }
}
