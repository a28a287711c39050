/*
 * Asset describing one ring menu: its interaction mode plus, for each of eight ring positions, an
 * icon sprite and a translated description, grouped under inspector headers.
 */
using UnityEngine;

public class RingMenuSetting : ScriptableObjectGUID
{
    public InteractionMode Mode;

    [Header("Sprites")]
    public Sprite SpriteRingTop;
    public Sprite SpriteRingTopLeft;
    public Sprite SpriteRingLeft;
    public Sprite SpriteRingBottomLeft;
    public Sprite SpriteRingBottom;
    public Sprite SpriteRingBottomRight;
    public Sprite SpriteRingRight;
    public Sprite SpriteRingTopRight;

    [Header("Descriptions")]
    public TranslationTerm DescriptionTop;
    public TranslationTerm DescriptionTopLeft;
    public TranslationTerm DescriptionLeft;
    public TranslationTerm DescriptionBottomLeft;
    public TranslationTerm DescriptionBottom;
    public TranslationTerm DescriptionBottomRight;
    public TranslationTerm DescriptionRight;
    public TranslationTerm DescriptionTopRight;
}
