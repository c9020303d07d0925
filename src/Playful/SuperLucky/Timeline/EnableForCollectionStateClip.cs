/*
 * Timeline clip asset that resolves three scene GameObjects and takes a collection type, then
 * passes them all to an EnableForCollectionStateBehaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Playful.SuperLucky.Gameplay.Trinkets;

namespace Playful.SuperLucky.Timeline
{
    public class EnableForCollectionStateClip : PlayableAsset
    {
        [SerializeField]
        private CollectionStatusType _collectionType;

        [SerializeField]
        private ExposedReference<GameObject> _beActiveIfAlreadyCollected;

        [SerializeField]
        private ExposedReference<GameObject> _beActiveIfTrue;

        [SerializeField]
        private ExposedReference<GameObject> _beActiveIfFalse;

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            var playable = ScriptPlayable<EnableForCollectionStateBehaviour>.Create( graph );
            // Each exposed reference resolves through this graph's resolver. A reference left
            // unset resolves to null, and the behaviour then leaves that object untouched.
            var resolver = graph.GetResolver();

            playable.GetBehaviour().Initialize(
                _collectionType,
                _beActiveIfAlreadyCollected.Resolve(resolver),
                _beActiveIfTrue.Resolve(resolver),
                _beActiveIfFalse.Resolve(resolver));

            return playable;
        }
    }
}
