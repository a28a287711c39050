/*
 * Defines a tutorial asset with text, a glossary entry, and Requirements and Objectives arrays
 * that are stored polymorphically via SerializeReference. Validate rejects an array containing
 * null entries and reports this through message.
 */
using MSLib.Linq;
using UnityEngine;

public class TutorialSetting : ScriptableObjectGUID
{
	public TranslationTerm Title;
	public TranslationTerm Description;
	public TranslationTerm Hint;
	public GlossaryEntry GlossaryEntry;
	[SerializeReference] public ITutorialObjective[] Requirements;
	[SerializeReference] public ITutorialObjective[] Objectives;

	public bool Validate(ITutorialObjective[] objectives, ref string message)
	{
		if (!objectives.All(o => o != null))
		{
			message = "Objectives cannot be NULL";
			return false;
		}

		return true;
	}
}
