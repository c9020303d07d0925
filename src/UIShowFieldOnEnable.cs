using System;
using UnityEngine;
using TMPro;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.SuperLucky.Gameplay.Pickups;

/// <summary>
/// Displays different fields on enable, such as a count of total mochi, score, lives, or level.
/// </summary>
public class UIShowFieldOnEnable : MonoBehaviour
{
    /// <summary>
    /// Type of field to represent
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Just plain text
        /// </summary>
        Nothing,

        /// <summary>
        /// Used for Level End Screen
        /// </summary>
        Shimmers,
        
        /// <summary>
        /// Used for Level Select
        /// </summary>
        Lives,

        /// <summary>
        /// Used for Level Select
        /// </summary>
        Score,

        /// <summary>
        /// Level select
        /// </summary>
        LevelName
    }

    /// <summary>
    /// Type of field to display
    /// </summary>
    public FieldType Type;

    /// <summary>
    /// Target text to display
    /// </summary>
    public TextMeshPro Text;

    void OnEnable()
    {
        // Any field type without a case, including Nothing, shows this placeholder.
        string text = "Nada";
        switch(Type)
        {
            case FieldType.Shimmers:
                // In red coin mode the tally text for red coins replaces the plain coin total.
                if(Game.ActiveMode is RedCoinModeController)
                {
                    text = WorldPickup.CalculateSpecialCoinTallyText(WorldPickup.RED_COIN_TYPE);
                }
                else
                {
                    text = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.ToString();
                }
                break;
            case FieldType.Lives:
                text = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.ToString();
                break;
            case FieldType.Score:
                text = Score.CurrentScore.ToString();
                break;
            case FieldType.LevelName:
                var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
                // Requires a registered world map manager; it is not null-checked here.
                text = worldMapManager.GetCurrentLevelDisplayName();
                break;
        }
        // Text must be assigned; it is not null-checked.
        Text.text = text;
    }
}
