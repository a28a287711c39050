/*
 * Shows the worker's name and opens the global input popup so the player can rename the worker.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class TitleSectionWorker : DetailDisplaySectionWorker
{
	public TextMeshProUGUI Name;
	public ExposedButton ChangeNameButton;

	public override void Init(World world, Worker worker)
	{
		Name.text = worker.Name;
	}

	public override bool ShouldBeVisible(World world, Worker worker)
	{
		return true;
	}

	public override void UpdateUi(World world, Worker worker)
	{
		if (ChangeNameButton.Pressed())
		{
			// The popup is prefilled with the current name. The name is assigned only when the
			// player confirms.
			Game.SceneReferences.UIRoot.GlobalInputPopup.Show(world, "MainScene/DetailDisplay/ChangeWorkerName".ToLocalized(), worker.Name, true, (yes, result) =>
			{
				if (yes)
				{
					worker.Name = result;
				}
			});
		}

		// The name is read again on every update, so a confirmed rename appears on the next frame.
		Name.text = worker.Name;
	}
}
