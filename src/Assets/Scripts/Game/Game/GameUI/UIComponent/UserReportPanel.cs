/*
 * Runs an in-game pop-up where the player files a bug or feedback report, which is posted as a
 * Trello card through the Easy Feedback API classes. Opening the panel starts a coroutine that can
 * capture a screenshot into a Temporary folder before the form shows. UpdateUi enables sending
 * once both text fields are filled, then calls Submit. Submit gathers the form text, a fresh save,
 * settings, the log, system details and labels into the current Report, and SubmitAsync uploads
 * it, writing a feedback- folder when storing locally or when the upload fails. Init resends
 * leftover feedback- folders, and the shared _isSubmitting flag keeps the panel from closing
 * mid-upload.
 */
using AeLa.EasyFeedback;
using AeLa.EasyFeedback.APIs;
using AeLa.EasyFeedback.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
/// UI element for user reports.
/// </summary>
public class UserReportPanel : PopUpComponent
{
    /// <summary>
    /// Enabled by UpdateUi only while both summary and description hold text; pressing it triggers
    /// Submit.
    /// </summary>
    public ExposedButton SendButton;

    /// <summary>
    /// Closes and clears the form, as a right click does, unless an upload is running.
    /// </summary>
    public ExposedButton CancelButton;

    /// <summary>
    /// Shows the sending and sent status; closing it resets the panel through UpdateUi or, during
    /// an upload, through SubmitAsync.
    /// </summary>
    public InfoBox InfoBox;

    /// <summary>
    /// Holds an EBugCategory value that AddFormValuesToReport maps to a Trello list name.
    /// </summary>
    public ValueChooser CategoryChooser;

    public TMP_InputField SummaryInputField;

    public TMP_InputField DescriptionInputField;

    /// <summary>
    /// ShowFeedbackForm turns this off for one opening; closing the panel through Show(world,
    /// false) sets it back to true.
    /// </summary>
    [Tooltip("Include screenshot with reports?")]
    public bool IncludeScreenshot = true;

    /// <summary>
    /// When true, an Additional Info section gets version, difficulty, day count, session time and
    /// display settings.
    /// </summary>
    public bool IncludeGraphicsInfo = true;

    /// <summary>
    /// When true, a System Info section gets OS, processor, memory and graphics device details.
    /// </summary>
    public bool IncludeSystemInfo = true;

    /// <summary>
    /// Shows the captured screenshot; hidden for feedback forms and shown again on close.
    /// </summary>
    public Image ThumbnailViewer;

    /// <summary>
    /// Supplies the token, the board's list names, ids and labels, and StoreLocal, which switches
    /// between uploading and writing to disk.
    /// </summary>
    [Tooltip("Easy Feedback configuration file")]
    public EFConfig Config;

    /// <summary>
    /// Opens the panel preset to the Feedback category with no screenshot and no thumbnail; closing
    /// restores both.
    /// </summary>
    public void ShowFeedbackForm(World world)
    {
        CategoryChooser.SetSelectedValue(EBugCategory.Feedback);
        // Must be cleared before Show, because ScreenshotAndOpenForm reads the flag when it runs.
        IncludeScreenshot = false;
        ThumbnailViewer.gameObject.SetActive(false);
        Show(world, true);
    }

    /// <summary>
    /// Initialize the component.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        // Registers the open-report key action and pop-up behaviour: stackable, pausing the game
        // and locking other keys while open.
        InitPopUp(
            Game.Settings.GameActionSettings.OpenUserReport,
            PopUpWindowOption.Stackable | PopUpWindowOption.AutoPause | PopUpWindowOption.LockAllKeys);
        base.Init(world);

        // Only these four categories can be chosen; each maps to a list name in ToTrelloBoardName.
        CategoryChooser.Init(I2.Loc.LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Categories"), new List<EBugCategory>
        {
            EBugCategory.Bug,
            EBugCategory.Feedback,
            EBugCategory.GraphicGlitch,
            EBugCategory.PerformanceIssue,
        });
        // SubmitAsync calls Init with null after an upload, so the InfoBox is initialised only
        // when a world is given.
        if (world != null)
        {
            InfoBox.Init(world);
        }

        // Send Button;
        SendButton.interactable = false;

        // Start Init.
        gameObject.SetActive(true);
        // The object is activated yet hidden through the zero scale set by Show(false), so it can
        // run coroutines while out of view.
        Show(false);

        // Reset Trello.
        if (!Config.StoreLocal)
        {
            // Runs on every Init, so each reset creates a new Trello client and rescans for unsent
            // reports.
            InitTrelloAPI();
            // Check for unsent reports.
            CheckForUnsentReports();
        }
    }

    /// <summary>
    /// Scans subfolders of the persistent data path whose path contains feedback-, as WriteLocal
    /// names them, and starts one resend coroutine per folder. _unsentSubmitting counts them so the
    /// last to finish clears _isSubmitting; with three folders it starts at 3 and reaches 0 only
    /// after all three end.
    /// </summary>
    private void CheckForUnsentReports()
    {
        _unsentSubmitting = 0;
        string[] feedbackDirectories = Directory.GetDirectories(Application.persistentDataPath);
        try
        {
            foreach (string dir in feedbackDirectories)
            {
                if (dir.Contains("feedback-"))
                {
                    string[] filesToAttach = Directory.GetFiles(dir);
                    _unsentSubmitting++;
                    // extract files and send; delete folder on success response
                    IEnumerator coroutine = SendUnsentReport(dir, filesToAttach, new Report());
                    StartCoroutine(coroutine);
                }
            }
        }
        catch (Exception e)
        {
            // A failure while listing files ends the scan; coroutines already started keep
            // running.
            Debug.LogException(e);
            return;
        }
    }
    
    /// <summary>
    /// Send a report that was|failed to submit prior.
    /// </summary>
    /// <param name="feedbackDirectory"></param>
    /// <param name="attachments"></param>
    /// <param name="report"></param>
    /// <returns></returns>
    private IEnumerator SendUnsentReport(string feedbackDirectory, string[] attachments, Report report)
    {
        // Marks an upload as running so the panel can't be cancelled. Each file is sorted by name:
        // the meta file, report text and screenshot feed the card, and any other file becomes an
        // attachment keyed by its file name.
        _isSubmitting = true;
        bool error = false;
        string description = "";
        byte[] screenshot = null;
        string title = "";
        string listID = "";
        foreach (string filePath in attachments)
        {
            string fileName = Path.GetFileName(filePath);
            switch (fileName)
            {
                case "reportMeta.txt":
                    // reportMeta.txt holds title, list name and list id on three lines, as
                    // WriteLocal writes them; only the first and third are read, so fewer than
                    // three lines throws here.
                    string[] meta = System.IO.File.ReadAllLines(feedbackDirectory + "/reportMeta.txt");
                    title = meta[0];
                    listID = meta[2];
                    break;
                case "report.txt":
                    description = System.IO.File.ReadAllText(feedbackDirectory + "/report.txt");
                    break;
                    
                case "screenshot.png":
                    screenshot = System.IO.File.ReadAllBytes(feedbackDirectory + "/screenshot.png");
                    break;
                
                default:
                    report.AttachFile(fileName, feedbackDirectory + "/" + fileName); // key = fileName, value = path
                    break;
            }
        }
        // A card is posted only when both the report text and a title were found.
        if (description != "" && title != "")
        {
            // The callback sets error on failure; attachments go to the new card only when it was
            // created without any error.
            yield return _trello.AddCard(title ?? "[no summary]", description ?? "[no detail]", report.Labels,
                listID, success => { if (!success){ error = true; } }, screenshot);
            if (_trello.LastAddCardResponse != null && !_trello.UploadError && !error)
            {
                yield return AttachFilesAsync(report, _trello.LastAddCardResponse.id, success =>
                    { if (!success) { error = true; } });
            }
        }
        // The folder is deleted only when nothing failed, so a failed resend leaves it for the
        // next scan.
        if (!_trello.UploadError && !error)
        {
            try
            {
                Directory.Delete(feedbackDirectory, true);
            }
            catch (IOException e)
            {
                Debug.LogException(e);
            }
        }
        // Each finished folder decrements the shared counter; the last one clears _isSubmitting.
        if (--_unsentSubmitting == 0)
        {
            _isSubmitting = false;
        }
    }

    /// <summary>
    /// Update UI component.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void UpdateUi(World world)
    {
        // Returns early while hidden, including the zero-scale state set by Show(false).
        if (!IsShown())
        {
            return;
        }

        // Both fields must be non-empty; text made only of spaces still counts.
        if (SummaryInputField.text != "" && DescriptionInputField.text != "")
        {
            SendButton.interactable = true;
        }
        else
        {
            SendButton.interactable = false;
        }
        CategoryChooser.UpdateUi();
        InfoBox.UpdateUi(world);

        if (SendButton.Pressed())
        {
            Submit();
        }
        // Right click acts as cancel; both are ignored while an upload runs so the form isn't
        // cleared mid-send.
        if (CancelButton.Pressed() || UISystem.RightClickTriggered())
        {
            if (!_isSubmitting)
            {
                Show(world, false);
                ClearForm();
            }
        }

        // InfoBox closing is handled in two stages across calls: while the box is still active,
        // the panel closes and the box is hidden; later, once it is inactive and no upload runs,
        // the closed flag is reset and the panel rebuilt through Init.
        if (InfoBox.WasClosed() && InfoBox.gameObject.activeInHierarchy)
        {
            Show(world, false);
            InfoBox.SetVisibility(false);
        }
        if (InfoBox.WasClosed() && !InfoBox.gameObject.activeInHierarchy && !_isSubmitting)
        {
            InfoBox.SetIsClosed(false);
            ClearForm();
            Init(world);
        }
    }

    private void ClearForm()
    {
        SummaryInputField.text = "";
        DescriptionInputField.text = "";
    }

    /// <summary>
    /// Path of the screenshot for the open form; deleted and emptied when the panel closes.
    /// </summary>
    private string _screenshotPath;

    /// <summary>
    /// Running screenshot-and-open coroutine; while set, further Show(world, true) calls start
    /// nothing new.
    /// </summary>
    private Coroutine _ssCoroutine;

    /// <summary>
    /// Report created by ScreenshotAndOpenForm and filled by Submit.
    /// </summary>
    private Report _currentReport;

    /// <summary>
    /// True while any upload runs; blocks cancel and the InfoBox reset in UpdateUi.
    /// </summary>
    private bool _isSubmitting;

    /// <summary>
    /// Number of resend coroutines still running.
    /// </summary>
    private int _unsentSubmitting;

    private Trello _trello;
    
    /// <summary>
    /// Initialize the Trello API.
    /// </summary>
    public void InitTrelloAPI() 
    {
        // Called from Init only when reports aren't stored locally; SubmitAsync uses _trello only
        // in that mode.
        _trello = new Trello(Config.Token);
    }
    
    /// <summary>
    /// Submit the report.
    /// </summary>
    public void Submit()
    {
        // Shows the sending message with the close button locked, fills the report, then runs the
        // upload on the UI root's behaviour rather than this panel's.
        HelperMethods.SetLocalizedString(InfoBox.Text, I2.Loc.LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sending"));
        InfoBox.SetVisibility(true);
        InfoBox.CloseButton.interactable = false;
        AddFormValuesToReport(_currentReport);
        Game.SceneReferences.UIRoot.StartCoroutine(SubmitAsync(_currentReport));
    }
    
    /// <summary>
    /// Add form data to report.
    /// </summary>
    /// <param name="report"></param>
    private void AddFormValuesToReport(Report report)
    {
        // Sections are added only if missing, so text is appended to any that already exist.
        report.Title = SummaryInputField.text;
        string desc = "Description";
        if (!report.HasSection(desc))
        {
            report.AddSection(desc);
        }
        report[desc].AppendLine(DescriptionInputField.text);

        // get list
        string trelloListName =
            ToTrelloBoardName((EBugCategory) CategoryChooser.GetSelectedValue());

        // Picks the configured list whose name equals the mapped category name; if none matches,
        // the report's list is left unchanged.
        for (int i = 0; i < Config.Board.ListNames.Length; i++)
        {
            if (Config.Board.ListNames[i].Equals(trelloListName))
            {
                report.List.id = Config.Board.ListIds[i];
                report.List.name = Config.Board.ListNames[i];
                break;
            }
        }
        // attempt to save player data into report
        try
        {
            // The filtered summary names the save file, so 'Crash at night!' gives Crashatnight.
            // Any failure in this block is logged and the remaining attachments in it are skipped.
            string saveFileName = ParseSummary(SummaryInputField.text);
            Directory.CreateDirectory(Application.persistentDataPath + "/Temporary");
            // Writes a fresh save into Temporary so it can be attached as a .onbu file.
            SaveSystem.Save(SaveFileInformation.GenerateNew(Application.persistentDataPath + "/Temporary/",
                saveFileName, false, Game.Data.World.DifficultyMode, Game.Data.World.Difficulty));
            if (File.Exists(Application.persistentDataPath + "/Temporary/" + saveFileName + ".onbu"))
            {
                report.AttachFile(saveFileName + ".onbu", Application.persistentDataPath + "/Temporary/" + saveFileName + ".onbu");
            }

            if (File.Exists(Application.persistentDataPath + "/Settings.ini"))
            {
                report.AttachFile("Settings.ini", Application.persistentDataPath + "/Settings.ini");
            }
            if (File.Exists(Application.persistentDataPath + "/controls.json"))
            {
                // Attached under the name control.json although the file on disk is controls.json.
                report.AttachFile("control.json", Application.persistentDataPath + "/controls.json");
            }

            if (File.Exists(Application.persistentDataPath + "/Player.log"))
            {
                // The log is copied into Temporary and the copy is attached as log.txt.
                File.Copy(Application.persistentDataPath + "/Player.log",
                    Application.persistentDataPath + "/Temporary/Player.log");
                report.AttachFile("log.txt", Application.persistentDataPath + "/Temporary/Player.log");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        if (IncludeGraphicsInfo)
        {
            desc = "Additional Info";
            if (!report.HasSection(desc))
            {
                report.AddSection(desc);
            }
            try
            {
                // Any exception here stops adding lines and is ignored, keeping the lines already
                // appended.
                report[desc].AppendLine("Version: " + Application.version);
                report[desc].AppendLine("Difficulty: " + Game.Data.World.DifficultyMode.name);
                report[desc].AppendLine("Day Count: " + Game.Data.World.Time.Days.ToString());
                report[desc].AppendLine("Session Duration: " + TimeSpan.FromSeconds(Time.unscaledTime).ToString("g"));
                report[desc].AppendLine("Quality Level: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
                report[desc].AppendLine("Resolution: " + Screen.width.ToString() + "x" + Screen.height.ToString());
                report[desc].AppendLine("Full Screen: " + Screen.fullScreen.ToString());
            }
            catch (Exception)
            {
            }
        }
        if (IncludeSystemInfo)
        {
            desc = "System Info";
            if (!report.HasSection(desc))
            {
                report.AddSection(desc);
            }
            report["System Info"].AppendLine("OS: " + SystemInfo.operatingSystem);
            report["System Info"].AppendLine("Processor: " + SystemInfo.processorType);
            report["System Info"].AppendLine("Memory: " + SystemInfo.systemMemorySize.ToString());
            report["System Info"].AppendLine("Graphics API: " + SystemInfo.graphicsDeviceType.ToString());
            report["System Info"].AppendLine("Graphics Processor: " + SystemInfo.graphicsDeviceName);
            report["System Info"].AppendLine("Graphics Memory: " + SystemInfo.graphicsMemorySize.ToString());
            report["System Info"].AppendLine("Graphics Vendor: " + SystemInfo.graphicsDeviceVendor);
        }
        
        // Labels are matched by exact name against the board's labels: one OS label picked by
        // substring of the OS string, dev bug when the description contains -dev, and a version
        // label of v plus the application version, so version 1.2.0 looks for v1.2.0.
        string version = Application.version;
        string opsys = SystemInfo.operatingSystem;
        string reportContent = DescriptionInputField.text;
        Label[] labels = Config.Board.Labels;

        int labelIndex = -1;
        // Windows is tested first, then Mac, then Linux; at most one OS label is added.
        if (opsys.Contains("Win"))
        {
            // windows
            labelIndex = GetLabelIndex("Windows", labels);
            if (labelIndex != -1)
            {
                report.AddLabel(labels[labelIndex]);
            }
        }
        else if (opsys.Contains("Mac"))
        {
            // mac
            labelIndex = GetLabelIndex("Mac", labels);
            if (labelIndex != -1)
            {
                report.AddLabel(labels[labelIndex]);
            }
        }
        else if (opsys.Contains("Linux"))
        {
            // linux
            labelIndex = GetLabelIndex("Linux", labels);
            if (labelIndex != -1)
            {
                report.AddLabel(labels[labelIndex]);
            }
        }
        if (reportContent.Contains("-dev"))
        {
            // dev bug
            labelIndex = GetLabelIndex("dev bug", labels);
            if (labelIndex != -1)
            {
                report.AddLabel(labels[labelIndex]);
            }
        }
        // version
        labelIndex = GetLabelIndex("v" + version, labels);
        if (labelIndex != -1)
        {
            report.AddLabel(labels[labelIndex]);
        }
        // Removing Temporary also deletes the screenshot file saved there for the open form.
        if (Directory.Exists(Application.persistentDataPath + "/Temporary"))
        {
            Directory.Delete(Application.persistentDataPath + "/Temporary", true);
        }
    }
    
    /// <summary>
    /// Get a label's index or -1 if label does not exist
    /// </summary>
    /// <param name="name"></param>
    /// <param name="labels"></param>
    /// <returns></returns>
    private int GetLabelIndex(string name, Label[] labels)
    {
        // Linear scan by exact, case-sensitive name; returns the first match's position.
        int labelIndex = 0;
        foreach (Label foundName in labels)    // grab label's index.
        {
            if (foundName.name == name)
            {
                return labelIndex;
            }
            labelIndex++;
        }
        return -1;
    }
    /// <summary>
    /// Filter title for non-alphanumeric characters.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private string ParseSummary(string name) 
    {
        // Keeps only word characters, dropping spaces and punctuation. A result longer than 16
        // characters becomes its first 15, so 20 characters give 15, while exactly 16 stay whole;
        // "!!!" gives an empty string.
        Regex reg=new Regex("[\\w]+");
        MatchCollection matches = reg.Matches(name);
        string result = string.Empty;
        foreach (Match myMatch in matches)
        {
            result += myMatch.Value;
        }
        if (result.Length > 16)
        {
            return result.Substring(0, 15);
        }
        return result;
    }
    
    /// <summary>
    /// Submit the report asynchronously.
    /// </summary>
    /// <param name="report"></param>
    /// <returns></returns>
    private IEnumerator SubmitAsync(Report report)
    {
        // The Sent message and an enabled close button are set before the upload starts.
        bool error = false;
        _isSubmitting = true;
        HelperMethods.SetLocalizedString(InfoBox.Text, I2.Loc.LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sent"));
        InfoBox.CloseButton.interactable = true;
        if (!Config.StoreLocal)
        {
            // The card text is the whole report rendered by ToString, and the screenshot goes with
            // the card.
            yield return _trello.AddCard(report.Title ?? "[no summary]", report.ToString() ?? "[no detail]",
                report.Labels, report.List.id, success => { if (!success){ error = true; } }, report.Screenshot);
            if (_trello.LastAddCardResponse != null && !_trello.UploadError && !error)
            {
                yield return AttachFilesAsync(report, _trello.LastAddCardResponse.id, success =>
                    { if (!success) { error = true; } });
            }
        }
        else
        {
            // In local mode the report is only written to disk and the folder path logged.
            Debug.Log(WriteLocal(report));
        }

        // A failed upload falls back to a feedback- folder that CheckForUnsentReports resends on a
        // later Init; the exception, or else the error message, is logged.
        if (!Config.StoreLocal && (_trello.UploadError | error))
        {
            Debug.Log(WriteLocal(report));
            if (_trello.UploadException != null)
            {
                Debug.LogException(_trello.UploadException);
            }
            else if (_trello.ErrorMessage.Length > 0)
            {
                Debug.LogError(_trello.ErrorMessage);
            }
        }
        // If the InfoBox was closed during the upload, the reset UpdateUi skipped because
        // _isSubmitting was true is done here.
        if (InfoBox.WasClosed())
        {
            InfoBox.SetIsClosed(false);
            ClearForm();
            Init(null);
        }
        _isSubmitting = false;
    }
    
    /// <summary>
    /// Attach all files from the report and upload to Trello|local.
    /// </summary>
    /// <param name="report"></param>
    /// <param name="cardID"></param>
    /// <param name="callback"></param>
    private IEnumerator AttachFilesAsync(Report report, string cardID, Action<bool> callback)
    {
        // Uploads attachments one at a time to the card id, waiting on each; a failure is logged
        // and passed to the callback, and the loop moves on to the next file.
        bool error = false;
        for (int i = 0; i < report.Attachments.Count; ++i)
        {
            FileAttachment attachment = report.Attachments[i];
            yield return _trello.AddAttachmentAsync(cardID, success => { if (!success){ error = true; } },
                attachment.Data, null, attachment.Name, null);
            if (_trello.UploadError | error)
            {
                Debug.LogError("Failed to attach file to report.\nReason: " + _trello.ErrorMessage);
                callback(false);
            }
        }
        callback(true);
    }
    
    /// <summary>
    /// Write the report locally.
    /// </summary>
    /// <param name="report"></param>
    /// <returns>Directory path to report.</returns>
    private string WriteLocal(Report report)
    {
        // Returns an empty string when skipped, so callers then log an empty line.
        string directory = "";
        // if reportContent has less than 15 characters then it's not a valid place.
        if (report.Title.Length > 0 && report.GetLocalFileText().Length > 14)
        {
            // Folder names carry the local time to the second, month, day and year first, then
            // hours, minutes and seconds.
            directory = Application.persistentDataPath + "/feedback-" + System.DateTime.Now.ToString("MMddyyyy-HHmmss");
            Directory.CreateDirectory(directory);

            File.WriteAllText(directory + "/report.txt", report.GetLocalFileText());
            // Title, list name and list id on separate lines, read back by SendUnsentReport.
            File.WriteAllText(directory + "/reportMeta.txt", report.Title + "\n" + report.List.name + "\n" + report.List.id );
            if (report.Screenshot != null)
            {
                File.WriteAllBytes(directory + "/screenshot.png", report.Screenshot);
            }
            for (int i = 0; i < report.Attachments.Count; ++i)
            {
                FileAttachment attachment = report.Attachments[i];
                // Attachments are stored under their names, so SendUnsentReport reattaches them by
                // file name.
                File.WriteAllBytes(directory + "/" + attachment.Name, attachment.Data);
            }
        }
        return directory;
    }

    private IEnumerator ScreenshotAndOpenForm(World world, Report report)
    {
        // Captures the screen into Temporary and waits frame by frame until the file exists, since
        // the capture is written after this call returns.
        if (IncludeScreenshot)
        {
            if (!Directory.Exists(Application.persistentDataPath + "/Temporary"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/Temporary");
            }
            string fileName = "debug-" + System.DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";
            _screenshotPath = Path.Combine(Application.persistentDataPath + "/Temporary", fileName);
            ScreenCapture.CaptureScreenshot(_screenshotPath);
            while (!File.Exists(_screenshotPath))
            {
                yield return null;
            }
            Exception exception = null;

            // The file may still be in use just after it appears, so an IOException is retried up
            // to five times 0.1 seconds apart; any other exception ends the loop at once.
            for (int i = 0; i < 5; ++i)
            {
                bool retry = false;
                try
                {
                    report.Screenshot = File.ReadAllBytes(_screenshotPath);
                }
                catch (IOException e)
                {
                    Debug.LogErrorFormat("[Easy Feedback] IOException on screenshot read attempt {0}", i + 1);
                    Debug.LogException(e);
                    retry = true;
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("[Easy Feedback] Unexpected error on screenshot read attempt {0}", i + 1);
                    Debug.LogException(e);
                    exception = e;
                }
                if (!retry)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            if (report.Screenshot == null && exception != null)
            {
                Debug.LogError("Failed to capture screenshot.");
            }
        }
        // The form opens even without a screenshot. The base pop-up show is called directly, since
        // this class's override would only hide the panel while this coroutine is recorded.
        _currentReport = report;
        base.Show(world, true);

        // LoadImage resizes the 2x2 placeholder texture to the decoded image.
        Texture2D snap = new Texture2D(2, 2);
        snap.LoadImage(report.Screenshot);
        if (snap != null)
        {
            SetThumbnailViewer(snap);
        }
    }

    public override void Show(bool show)
    {
        // Hides by scaling to zero rather than deactivating, so the object keeps running
        // coroutines.
        gameObject.transform.localScale = show ? Vector3.one : Vector3.zero;
    }

    public override bool IsShown()
    {
        // Counts as shown only when the base pop-up is shown and the scale is non-zero.
        return base.IsShown() && gameObject.transform.localScale.magnitude > 0f;
    }

    /// <summary>
    /// Opening always goes through the screenshot coroutine, which shows the panel when done.
    /// Closing stops a pending capture only when uploading remotely with screenshots on, deletes
    /// the screenshot file, and restores what ShowFeedbackForm changes: screenshots on, Bug
    /// category, thumbnail visible.
    /// </summary>
    public override void Show(World world, bool show)
    {
        Show(false);
        if (show)
        {
            if (_ssCoroutine == null)
            {
                _ssCoroutine = StartCoroutine(ScreenshotAndOpenForm(world, new Report()));
            }
            return;
        }
        if (!Config.StoreLocal && IncludeScreenshot && _ssCoroutine != null)
        {
            StopCoroutine(_ssCoroutine);    // shouldn't delete
        }
        try
        {
            if (File.Exists(_screenshotPath))
            {
                File.Delete(_screenshotPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        _screenshotPath = string.Empty;
        _ssCoroutine = null;
        IncludeScreenshot = true;
        CategoryChooser.SetSelectedValue(EBugCategory.Bug);
        ThumbnailViewer.gameObject.SetActive(true);
        base.Show(world, false);
    }
    
    /// <summary>
    /// Choose image for the Thumbnail Viewer.
    /// </summary>
    /// <param name="texture"></param>
    public void SetThumbnailViewer(Texture2D texture)
    {
        // Centre pivot; preserveAspect keeps the screenshot's proportions inside the viewer.
        if (texture != null && ThumbnailViewer != null)
        {
            ThumbnailViewer.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f));
            ThumbnailViewer.preserveAspect = true;
        }
    }
    
    /// <summary>
    /// Boolean result if the user report is being sent to trello.
    /// </summary>
    /// <returns></returns>
    public bool IsSubmitting()
    {
        return _isSubmitting;
    }
    /// <summary>
    /// Names must match Config.Board.ListNames exactly for AddFormValuesToReport to pick a list;
    /// other categories give an empty name.
    /// </summary>
    private string ToTrelloBoardName(EBugCategory category)
    {
        switch (category)
        {
            case EBugCategory.Bug:
                return "Bugs (EF)";
            case EBugCategory.PerformanceIssue:
                return "Performance Issue (EF)";
            case EBugCategory.GraphicGlitch:
                return "Graphic Glitch (EF)";
            case EBugCategory.Feedback:
                return "Feedback (EF)";
            default:
                return "";
        }
    }
}
