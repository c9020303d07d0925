/*
 * An asset that describes what a trinket grants: a type, an integer value, a string, an optional
 * stat event for collection, and bonus points. The values are set in the editor, or through Init
 * for instances created at runtime. Trinket reads the type and passes the whole asset to
 * TrinketRewardManager when it is collected.
 */
using Playful.SuperLucky.StatTracking;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
    [CreateAssetMenu(fileName = "TrinketRewardData", menuName = "Trinket/TrinketRewardData", order = 2)]
    public class TrinketRewardData : ScriptableObject
    {
        [SerializeField] private TrinketType                    _trinketType;
        [SerializeField] private int                            _trinketValue;
        [SerializeField] private string                         _trinketString;
        [SerializeField] private StatEventScriptableObject      _statEventOnCollect;
        [SerializeField] private int                            _bonusPoints;
        
        public TrinketType TrinketType => _trinketType;
        public int TrinketValue =>  _trinketValue;
        public string TrinketString => _trinketString;
        public StatEventScriptableObject StatEventOnCollect => _statEventOnCollect;
        public int BonusPoints => _bonusPoints;

        /// <summary>
        /// Init overwrites every field. Arguments that are left out reset to a Coin of value 0
        /// named "trinket" with no stat event and no bonus, so a call that names only the type
        /// clears any earlier values.
        /// </summary>
        public void Init(TrinketType trinketType = TrinketType.Coin, int trinketValue = 0, string trinketString = "trinket", StatEventScriptableObject statEvent = null, int bonusPoints = 0)
        {
            _trinketType = trinketType;
            _trinketValue = trinketValue;
            _trinketString = trinketString;
            _statEventOnCollect = statEvent;
            _bonusPoints = bonusPoints;
        }
    }
}
