/*
 * On first access, Player finds a PlayerController through FindComponentUpwards and caches it; the
 * lookup repeats while the result stays null.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Player
{
    public class PlayerModifier : Element
    {
        private PlayerController _player;
        public PlayerController Player { get { if (_player == null) _player = this.FindComponentUpwards<PlayerController>(); return _player; } }
    }
}
