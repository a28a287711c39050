// A localization term set in the settings; its text comes from I2's LocalizationManager.
using System;
using I2.Loc;

[Serializable]
public struct TranslationTerm
{
    public string Term;
    // Shown while no term has been set yet
    public string PlaceHolderString;

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(Term);
    }

    public override string ToString()
    {
        return LocalizationManager.GetTranslation(Term);
    }

    // For text that is put together with other text first and fixed for right-to-left as a whole
    public string ToStringNoRTL()
    {
        return LocalizationManager.GetTranslation(Term, false);
    }

    // The text in the default language, whatever the current one (e.g. for console command arguments)
    public string GetDefaultTranslation()
    {
        return LocalizationManager.GetTranslation(Term, false, 0, true, false, null, DefaultLanguage, true);
    }

    public const string DefaultLanguage = "English";
}
