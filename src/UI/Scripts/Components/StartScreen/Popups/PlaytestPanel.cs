/*
 * Offers two ways out of the playtest panel: exit directly, or open the active survey URL, record
 * the click in GameSettings and then exit. Exit clears the first-session flag and loads the start
 * screen scene in single mode, replacing every open scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlaytestPanel : PanelBase
{
    public ExposedButton ExitButton;
    public ExposedButton SurveyButton;
    public override void Init(World world)
    {
        
    }

    public override void UpdateUi(World world)
    {
        if (ExitButton.Pressed())
        {
            Exit();
        }
        
        if (SurveyButton.Pressed())
        {
            Application.OpenURL(Game.Settings.ActiveDemoSettings.ActiveSurveyURL);
            GameSettings.Instance.ApplySurveyClicked(true, Game.Settings.ActiveDemoSettings.ActiveSurveyURL);
            
            Exit();
        }
    }

    private void Exit()
    {
        Game.Data.FirstSessionStart = false;
        SceneManager.LoadScene("Scenes/Startscreen", LoadSceneMode.Single);
    }
}
