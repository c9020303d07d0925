/*
 * On Start, the profile's total lives are raised to 5 if the stored value is below 5; a value of 5
 * or more is left unchanged.
 */
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.Player
{
    public class ResetPlayerLives : MonoBehaviour
    {
        private void Start()
        {
            if (SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetValue() < 5f)
            {
                SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(5f);
            }
        }
    }
}
