/*
 * Defines one notification: log category, severity and translated message. An optional sound
 * effect field is shown and required in the inspector only while OverrideSoundEffect is set.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class NotificationSetting : ScriptableObjectGUID
{
    public ELogCategory Category;
    public ELogSeverity Severity;
    public TranslationTerm Message;

    [Space]
    public bool OverrideSoundEffect;
    
    [ShowIf(nameof(OverrideSoundEffect))]
    [HideLabel]
    [Required]
    public SoundEffectSetting SoundEffect;

}
