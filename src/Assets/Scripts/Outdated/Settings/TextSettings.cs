/*
 * Asset holding text link colours, with a normal and a hover colour for default, glossary and
 * occupant links.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class TextSettings : ScriptableObject
{
	[Header("Links")]
	public Color DefaultLinkColor;
	public Color DefaultLinkHoverColor;
	public Color GlossaryLinkColor;
	public Color GlossaryHoverColor;
	public Color OccupantLinkColor;
	public Color OccupantLinkHoverColor;
}
