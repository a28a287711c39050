/*
 * A read-only panel that, while active, refreshes on each update. It shows the current research,
 * the next queued research, the worker count, the research speed and the stored knowledge.
 * Visibility is just the GameObject's active state.
 */
using TMPro;
using UnityEngine;
using I2.Loc;

public class ResearchDetailsDisplay : CloseableUIComponent
{
    public TextMeshProUGUI CurrentResearch;
    
    public TextMeshProUGUI FutureResearch;

    public TextMeshProUGUI CurrentScientists;

    public TextMeshProUGUI CurrentEfficiency;

    public TextMeshProUGUI KnowledgeAmount;

    public override void Init(World world)
    {
        Show(false);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }
        
        CurrentResearch.text = world.Research.CurrentResearch != null ? world.Research.CurrentResearch.GetName() : LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch");
        // Only the head of the future queue is shown. Both the current and the future line fall
        // back to the same "no research" translation.
        FutureResearch.SetLocalizedString(world.Research.FutureResearch.Count > 0 ? world.Research.FutureResearch[0].GetName() : LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch"));
        
        int numberOfWorkers = ResearchSystem.GetNumberOfResearchWorkers(world);
        CurrentScientists.text = numberOfWorkers.ToString();
        // ResearchSpeed is a multiplier shown as a rounded percentage; for example, 1.25 becomes
        // "125%".
        CurrentEfficiency.text = string.Format("{0:F0}%", world.Research.ResearchSpeed * 100.0f);

        KnowledgeAmount.text = world.Research.KnowledgeAmount.ToString();
    }

    public override void Show(bool show)
    {
        gameObject.SetActive(show);
    }
}
