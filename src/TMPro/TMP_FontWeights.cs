/*
 * Serializable pair of TMP_FontAsset references for the regular and italic typefaces.
 */
using System;

namespace TMPro
{
    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }
}
