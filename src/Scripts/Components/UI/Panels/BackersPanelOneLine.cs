/*
 * Scrolls a single text block of backer names up the screen as a window of limited lines. Init and
 * Reset read the names from a text file under the data path and fill the window. UpdateUi moves
 * the text up in real time. Once the text has passed the intro rects, each time it passes a line
 * threshold it shifts back and trades its first line for the next name. When the names run out it
 * only drops lines, and the panel closes once the text is empty; hiding reloads everything.
 */
using Assets.Scripts.Components.StartScreen;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Rnd = UnityEngine.Random;
using I2.Loc;

public class BackersPanelOneLine : PanelBase
{
    public float ScrollSpeed;
    public Text Backers;
    public RectTransform RectTrans;
    public ExposedButton BackButton;

    public CanvasGroup BackersCanvas;
    public CanvasGroup StartScreenCanvas;

    public List<RectTransform> Rects;
    public RectTransform BackersRect;

    public int OffsetText;
    public int OffsetPos;

    private string[] _backerList;
    private StringBuilder sb;
    private int _current;
    private Vector2 _startPos;
    private float _y;
    private int _lastSize;
    private List<int> _nameLength;
    private float _introHeight;

    public void Init(StartScreenUi startScreenUi)
    {
        _parentUi = startScreenUi;
        // Integer division: on a 1080-pixel screen, 1080 / -150 is -7, so the start offset is y 7.
        _startPos = new Vector2(0f, -(Screen.height / -150));
        _current = 0;
        _y = 0;
        _introHeight = 0f;
        // Total height of the intro rects, which must scroll past before lines start being
        // swapped.
        foreach (RectTransform rect in Rects)
        {
            _introHeight += rect.rect.height;
        }

        _nameLength = new List<int>();

        RectTrans.sizeDelta = new Vector2(GameSettings.Instance.ScreenWidth - 100, 0f);
        BackersRect.sizeDelta = new Vector2(GameSettings.Instance.ScreenWidth - 100, Screen.height / -100f);

        try
        {
            // A missing file logs the error and leaves an empty list, so no names are shown.
            _backerList = File.ReadAllLines(Application.dataPath + "/Scripts/Settings/Backers/backers.txt");
        }
        catch (FileNotFoundException e)
        {
            Debug.LogError(e);
            _backerList = new string[0];
        }

        sb = new StringBuilder();
        PopulateText();
    }

    public override void Init(World world)
    {
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;
        Vector2 currentPos = RectTrans.anchoredPosition;
        _y += ScrollSpeed * Time.unscaledDeltaTime;
        if (currentPos.y > _introHeight)
        {
            // Past the last line's threshold with no text left, the credits are finished.
            if (currentPos.y >= _introHeight + _lastSize + OffsetPos && sb.Length == 0)
            {
                Show(false);
            }
            else
            {
                if (currentPos.y >= _introHeight + _lastSize + OffsetPos)
                {
                    // Pulling _y back by the line height plus the offsets shifts the window by one
                    // line while the text appears to scroll steadily.
                    _y -= _lastSize + OffsetPos + OffsetText;
                    if (_current < _backerList.Length)
                        DeleteAndAppend();
                    else
                    {
                        RemoveFirstLine();
                        Backers.text = sb.ToString();
                    }
                }
            }
        }

        RectTrans.anchoredPosition = _startPos + new Vector2(0, _y);

        if (BackButton.Pressed()) Show(false);
    }

    private void Reset()
    {
        _current = 0;
        _y = 0;
        _nameLength = new List<int>();
        try
        {
            // If the file is missing here, the previously loaded list stays.
            _backerList = File.ReadAllLines(Application.dataPath + "/Scripts/Settings/Backers/backers.txt");
        }
        catch (FileNotFoundException e)
        {
            Debug.LogError(e);
        }

        sb = new StringBuilder();
        PopulateText();
    }

    private void PopulateText()
    {
        // About one line per 20 pixels of screen height, for example 54 lines at 1080 pixels.
        int maxLines = Mathf.CeilToInt(Screen.height / 20f);
        for (int i = _current; i < maxLines && _current < _backerList.Length; i++)
        {
            // The first line is a "Tier" heading at size 45. Because AddLine advances _current,
            // list entry 0 is never shown and names start at index 1.
            if (_current == 0)
            {
                AddLine("Tier", 45);
                _lastSize = 45;
            }

            else if (_current < _backerList.Length)
            {
                AddLine(_backerList[_current], 25);
            }
        }

        Backers.text = sb.ToString();
    }

    private void DeleteAndAppend()
    {
        RemoveFirstLine();
        AddLine(_backerList[_current], 25);
        _lastSize = 25;
        Backers.text = sb.ToString();
    }

    private void AddLine(string text, int size)
    {
        string startSize = "<size=" + size + ">";
        string endSize = "</size>";
        sb.AppendLine(startSize + text + endSize);
        // Stores each line's full character count, tags and newline included, so RemoveFirstLine
        // can cut exactly one line; "Ann" at size 25 counts 9 + 3 + 7 plus the newline.
        _nameLength.Add(startSize.Length + text.Length + endSize.Length + Environment.NewLine.Length);
        _current++;
    }

    private void RemoveFirstLine()
    {
        if (sb.Length > 0)
        {
            // Cuts the oldest line from the front, using the length recorded when it was added.
            sb.Remove(0, _nameLength[0]);
            _nameLength.RemoveAt(0);
        }
    }

    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            BackersCanvas.alpha = 1;
            BackersCanvas.blocksRaycasts = true;
            // The start screen fades out over 0.5 s while the credits canvas appears at once.
            DOTweenModuleUI.DOFade(StartScreenCanvas, 0, 0.5f);
            StartScreenCanvas.blocksRaycasts = false;
        }
        else
        {
            BackersCanvas.alpha = 0;
            BackersCanvas.blocksRaycasts = false;
            DOTweenModuleUI.DOFade(StartScreenCanvas, 1, 0.5f);
            StartScreenCanvas.blocksRaycasts = true;
            // Reset reloads the file and rebuilds the text, so the next show starts from the first
            // name.
            Reset();
        }
    }
}
