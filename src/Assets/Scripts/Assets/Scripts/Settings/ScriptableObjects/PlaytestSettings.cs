/*
 * Playtest switches for the survey, pop-up survey, welcome screen and NDA panels, plus a flag and
 * a list of research for restricting the tech tree.
 */
using System.Collections.Generic;

public class PlaytestSettings : ScriptableObjectGUID
{
    public string ActiveSurveyURL;
    public bool ShowSurvey;
    public bool ShowPopupSurvey;
    public bool ShowWelcomeScreen;
    public bool ShowNdaPanel;
    public bool ShowStreamerNdaPanel;

    public bool RestrictTechTree;
    public List<ResearchSetting> RestrictedResearch;
}
