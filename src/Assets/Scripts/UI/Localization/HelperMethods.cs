// Localization and formatting helpers for UI texts.
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;

public static class HelperMethods
{
    /// <summary>
    /// Sets the label's right-to-left flag from the current language before assigning the text, so
    /// the text follows that language's direction.
    /// </summary>
    public static void SetLocalizedString(this TMP_Text label, string text)
    {
        label.isRightToLeftText = LocalizationManager.IsRight2Left;
        label.text = text;
    }

    public static void SetLocalizedString(this TMP_InputField field, string text)
    {
        field.text = text;
    }

    // Enum values are translated by the term "Enums/<EnumType>/<Value>"
    public static string ToLocalizedString(this Enum value, bool fixForRtl = true)
    {
        return LocalizationManager.GetTermTranslation("Enums/" + value.GetType().Name + "/" + value, fixForRtl);
    }

    public static string ToLocalizedString(this bool value, bool fixForRtl = true)
    {
        // bool's ToString gives "True" or "False", so the terms are "Enums/Boolean/True" and
        // "Enums/Boolean/False".
        return LocalizationManager.GetTermTranslation("Enums/Boolean/" + value, fixForRtl);
    }

    public static string ToTimeString(this float seconds)
    {
        return GetTotalTimeMinSecString(TimeSpan.FromSeconds(seconds));
    }

    // Minutes in total (not wrapped at an hour) and seconds, e.g. "02:05" or "75:03"
    public static string GetTotalTimeMinSecString(TimeSpan time)
    {
        // Minutes are truncated and padded to at least two digits. For example, 125.7 seconds is 2
        // minutes and 5 seconds, giving "02:05", and 7500 seconds gives "125:00".
        return ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00");
    }

    public static string ToLocalized(this string term)
    {
        return LocalizationManager.GetTranslation(term);
    }

    public static string SetLocalizationParams(this string text, params (string name, string value)[] parameters)
    {
        // Parameters are applied one after another to the same text, in the order given.
        foreach ((string name, string value) in parameters)
        {
            LocalizationManager.ApplyLocalizationParams(ref text, name, value);
        }
        return text;
    }

    public static string SetLocalizationParams(this string text, ((string name, string value) first, (string name, string value) second) parameters)
    {
        // Lets a caller pass both parameters as one tuple, which is forwarded to the params
        // overload.
        return text.SetLocalizationParams(parameters.first, parameters.second);
    }

    // Fills one parameter ("{[name]}") of an already translated text
    public static string Localize(this string text, string paramName, string value)
    {
        LocalizationManager.ApplyLocalizationParams(ref text, paramName, value);
        return text;
    }

    public static string RemoveSpaces(this string text)
    {
        // Only the ordinary space character is removed; tabs and other whitespace stay.
        return text.Replace(" ", string.Empty);
    }

    public static bool IsDefaultOrNull<T>(this T value)
    {
        // True for null references and for a value type's default, e.g. 0 for an int.
        return EqualityComparer<T>.Default.Equals(value, default);
    }
}
