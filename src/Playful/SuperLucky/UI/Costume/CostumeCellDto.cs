/*
 * Plain data for one costume cell: its price, a preview texture, and whether it is undiscovered,
 * locked or owned.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui.Costume
{
    public struct CostumeCellDto
    {
        public enum State
        {
            Undiscovered,
            Locked,
            Owned
        }

        public int Price;
        public Texture2D PreviewImage;
        public State CurrentState;
    }
}
