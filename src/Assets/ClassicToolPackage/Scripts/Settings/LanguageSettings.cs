/*
 * Asset holding two font groups, regular and bold. Each group has a main font plus ordered lists
 * of TextMeshPro fonts: a default list and one each for Japanese, traditional Chinese, simplified
 * Chinese, Korean and Arabic. The inspector shows index labels on every list, so each position in
 * the order can be read off while editing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Assets.Scripts.Settings
{
    [Serializable]
    public class LanguageSettings : ScriptableObject
    {
        public FontSettingsPair RegularFontOrder;
        public FontSettingsPair BoldFontOrder;
    }

    [Serializable]
    public class FontSettingsPair //sheeesh hard to read, but i want it faster than long if
    {
        public TMP_FontAsset MainFont;
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> DefaultFontOrder; 
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> JapaneseFontOrder;
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> ChineseTraditionalFontOrder;
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> ChineseSimplifiedFontOrder;
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> KoreanFontOrder;
        [ListDrawerSettings(ShowIndexLabels = true)]
        public List<TMP_FontAsset> ArabicFontOrder;
    }
}
