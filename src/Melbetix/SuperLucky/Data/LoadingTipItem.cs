/*
 * A tip entry that pairs an image id with a localization text id.
 */
using System;

namespace Playful.SuperLucky.Data
{
    [Serializable]
    public class LoadingTipItem
    {
        public eTipImage ImageId;
        public string LocIDText;
    }
}
