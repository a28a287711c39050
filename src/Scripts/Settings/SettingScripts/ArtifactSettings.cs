/*
 * Defines an artifact asset: its localized name and description, its icon, a duration or unlimited
 * flag, an Area value, and whether it can be used on buildings or workers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Artifact", menuName = "Artifact", order = 44)]
public class ArtifactSetting : ScriptableObjectGUID
{
	public TranslationTerm Name;
	public TranslationTerm Description;

	public Sprite Icon;

	[Space]
	public bool UnlimitedDuration;
	public float Duration;
	public Area Area;

	[Space]
	public bool CanUseOnBuilding;
	public bool CanUseOnWorker;
}

public enum Area
{
	World,
	CurrentSettlement,
	SelectedBuilding,
	SelectedWorker
}
