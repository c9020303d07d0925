/*
 * Timeline clip asset that creates a CoinCounterStateBehaviour and hands it the scene text object
 * and the chosen ShowState.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Playful.SuperLucky.Timeline
{
    public class CoinCounterStateClip : PlayableAsset
    {
        [SerializeField]
        private ExposedReference<TMP_Text> _coinText;
        [SerializeField]
        private CoinCounterStateBehaviour.ShowState _showState;

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            var playable = ScriptPlayable<CoinCounterStateBehaviour>.Create( graph );
            // Resolves the exposed reference through the graph's resolver; an unresolved reference
            // yields null, and the behaviour then leaves the text alone.
            playable.GetBehaviour().Initialize( _coinText.Resolve(graph.GetResolver()), _showState );
            return playable;
        }
    }
}
