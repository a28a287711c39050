/*
 * Scrolls backer credits upward in two text columns, reading the four text assets named in _files
 * in order and placing a size-45 heading before each. Each column keeps its rich text in a
 * StringBuilder alongside a CreditsLine list holding each line's exact character length and size,
 * so the oldest line can be cut from the front once scrolled past. UpdateUi moves the content by
 * ScrollSpeed each frame and, depending on position, fills columns, inserts blank rows between
 * tiers, loads the next file, or swaps the top line for a new one. _current indexes _backerList;
 * AddLine advances it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.Base;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BackersPanelTwoLines : PanelBase
{
    public ExposedButton BackButton;
    public Text BackersLeft;
    public Text BackersRight;
    public RectTransform RectTrans;
    public CanvasGroup BackersCanvas;
    public CanvasGroup StartScreenCanvas;
    public List<RectTransform> Rects;
    public RectTransform BackersRect;
    public RectTransform BackersRectLeft;
    public RectTransform BackersRectRight;
    public List<TextAsset> Texts;

    public float ScrollSpeed;
    public int CreditsWidth;
    public int OffsetText;
    public int OffsetPos;
    public int MaxCharsPerLine;
    public int SpaceBetweenTiers;

    /// <summary>
    /// SwitchFile matches these against TextAsset.name, and the same index picks the heading text.
    /// </summary>
    private string[] _files = {"honorary_designer", "pillar_of_community", "beta_tester", "credits"};

    private string[] _backerList;
    private StringBuilder _sbL;
    private StringBuilder _sbR;
    private int _current;
    private int _gaps;

    private Vector2 _startPos;
    private float _y;

    private int _fileIndex;

    /// <summary>
    /// NameLength counts every character appended for the line, including tags and newline. "Abc"
    /// at size 25 gives 9 + 3 + 7 plus the newline length, which is 2 on Windows and 1 elsewhere.
    /// </summary>
    private struct CreditsLine
    {
        public int NameLength;
        public int Size;
        
        public CreditsLine(int nameLength, int size)
        {
            NameLength = nameLength;
            Size = size;
        }
    }

    private List<CreditsLine> _nameLengthLeft;
    private List<CreditsLine> _nameLengthRight;

    private float _introHeight;


    public override void Init(World world)
    {
    }

    public void Init(StartScreenUi startScreenUi)
    {
        FirstSelected = BackButton.gameObject;
        _parentUi = startScreenUi;
        // The content starts below the visible area; _y is added to this start position each
        // frame.
        _startPos = new Vector2(0f, -930f);
        _current = 0;
        _fileIndex = 0;
        _gaps = 0;
        _y = 0f;
        _introHeight = 0f;
        _backerList = new string[0];



        // _introHeight is the summed height of the intro rects. New lines are filled in only while
        // the content is below that height minus 20.
        foreach (var rect in Rects)
        {
            _introHeight += rect.rect.height;
        }

        _nameLengthLeft = new List<CreditsLine>();
        _nameLengthRight = new List<CreditsLine>();
        RectTrans.sizeDelta = new Vector2(1820, 0f);
        BackersRect.sizeDelta = new Vector2(1820, 980f);
        BackersRectLeft.sizeDelta = new Vector2(CreditsWidth, BackersRectLeft.sizeDelta.y);
        // Both columns get CreditsWidth, and the right column copies the left column's height.
        BackersRectRight.sizeDelta = new Vector2(CreditsWidth, BackersRectLeft.sizeDelta.y);
        // Custom position for BackersRectLeft
        BackersRectLeft.anchoredPosition = new Vector2(-(BackersRectLeft.sizeDelta.x / 4f), 0f);
        // Custom position for BackersRectRight
        BackersRectRight.anchoredPosition = new Vector2(((BackersRectLeft.sizeDelta.x / 4f) * 3f), 0f);
        
        _sbL = new StringBuilder();
        _sbR = new StringBuilder();
    }

    public override void UpdateUi(World world)
    {
        if (IsShown())
        {
            BackButton.enabled = true;
            BackButton.interactable = true;

            if (BackButton.Pressed())
            {
                Show(false);
            }

            // Holding Space scrolls at 400 units per second; releasing it sets 25, overriding the
            // inspector value.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                ScrollSpeed = 400f;
            }
            else if (Input.GetKeyUp(KeyCode.Space))
            {
                ScrollSpeed = 25f;
            }

            Vector2 p = RectTrans.anchoredPosition;

            // Always 44, the ceiling of 43.2; a column stops filling at that many lines.
            var maxLines = Mathf.CeilToInt(43.2f);

            int heightN1 = 0;

            // Unscaled delta time keeps the scroll running while the game's time scale is zero.
            _y += ScrollSpeed * Time.unscaledDeltaTime;
            // The height of the current top line, taken from the left column first; the swap
            // threshold depends on it.
            if (_nameLengthLeft.Count > 0)
            {
                heightN1 = _nameLengthLeft[0].Size;
            }
            else if (_nameLengthRight.Count > 0)
            {
                heightN1 = _nameLengthRight[0].Size;
            }
            else
            {
                heightN1 = 0;
            }
            
            if (p.y < (_introHeight - 20))
            {
                if (_nameLengthLeft.Count < maxLines)
                {
                    // After a list runs out, a blank row goes into both columns, and subtracting 2
                    // undoes the two AddLine increments. After SpaceBetweenTiers such rows, the
                    // next file loads.
                    if (_current >= _backerList.Length && _gaps < SpaceBetweenTiers)
                    {
                        AddLine(true," ", 25);
                        AddLine(false," ", 25);
                        _current -= 2;
                        _gaps++;
                    }
                    else
                    {
                        if (_gaps >= SpaceBetweenTiers && _fileIndex < _files.Length)
                        {
                            try
                            {
                                SwitchFile();
                                
                            }
                            catch (FileNotFoundException exc)
                            {
                                Debug.LogError(exc);
                            }
                        }
                        // Names alternate between the columns. The left AddLine consumes index
                        // _current and advances it, so the right column receives the next name. If
                        // the list ends after the left name, the right gets a blank and _current
                        // steps back to cancel that increment.
                        AddLine(true, _backerList[_current], 25);
                        if (_current < _backerList.Length)
                        {
                            AddLine(false, _backerList[_current], 25);
                        }
                        else
                        {
                            AddLine(false, " ", 25);
                            _current--;
                        }
                    }
                    BackersLeft.text = _sbL.ToString();
                    BackersRight.text = _sbR.ToString();
                }
            }
            else if (p.y>= _introHeight + heightN1 + OffsetPos && _gaps >= SpaceBetweenTiers)
            {
                if (_fileIndex< _files.Length)
                {
                    try
                    {
                        SwitchFile();
                        
                    }
                    catch (FileNotFoundException exc)
                    {
                        Debug.LogError(exc);
                    }
                }
            }
            else if (p.y >= _introHeight + heightN1 + OffsetPos && _nameLengthLeft.Count > 0 && _nameLengthRight.Count > 0)
            {
                // Pulls the content back by the height of the line about to be removed plus both
                // offsets, so the text does not jump. Size 25 with OffsetPos 5 and OffsetText 3
                // lowers _y by 33.
                _y -= heightN1 + OffsetPos + OffsetText;
                // With two names left, both columns get one. With one left, the left gets the name
                // and the right a blank. With none left, blank rows go in, or, once _fileIndex
                // passes 3 after the last file, lines are only removed so the columns empty out.
                if (_current + 1 < _backerList.Length)
                {
                    DeleteAndAppend();
                }
                else if(_current < _backerList.Length)
                {
                    DeleteAndAppendLeft();
                    DeleteAndAddBlankRight();
                }
                else
                {
                    if (_fileIndex > 3)
                    {
                        RemoveFirstLine();
                    }
                    else
                    {
                        DeleteAndAddBlank();
                    }
                    BackersLeft.text = _sbL.ToString();
                    BackersRight.text = _sbR.ToString();
                }
            }

            RectTrans.anchoredPosition = _startPos + new Vector2(0f, _y);
            
            // Hides the panel once the content has moved past the intro, OffsetPos and the screen
            // width.
            if (p.y > _introHeight + OffsetPos + GameSettings.Instance.ScreenWidth)
            {
                new WaitForSeconds(5f);
                Show(false);
            }
        }
    }

    /// <summary>
    /// Called from Show(false), so reopening starts again from the first file with empty columns.
    /// _introHeight is kept.
    /// </summary>
    private void Reset()
    {
        _current = 0;
        _y = 0f;
        _gaps = 0;
        _nameLengthLeft = new List<CreditsLine>();
        _nameLengthRight = new List<CreditsLine>();
        BackersRectLeft.sizeDelta = new Vector2(CreditsWidth, BackersRectLeft.sizeDelta.y);
        BackersRectRight.sizeDelta = new Vector2(CreditsWidth, BackersRectLeft.sizeDelta.y);
        BackersRectLeft.anchoredPosition = new Vector2(-(BackersRectLeft.sizeDelta.x / 4f), 0f);
        BackersRectRight.anchoredPosition = new Vector2(((BackersRectLeft.sizeDelta.x / 4f) * 3f), 0f);
        
        _fileIndex = 0;
        _backerList = new string[0];
        _sbL = new StringBuilder();
        _sbR = new StringBuilder();
    }

    private void DeleteAndAppend()
    {
        DeleteAndAppendLeft();
        DeleteAndAppendRight();
    }
    
    private void DeleteAndAppendLeft()
    {
        RemoveFirstLineLeft();
        AddLine(true, _backerList[_current], 25);
        BackersLeft.text = _sbL.ToString();
    }
    
    private void DeleteAndAppendRight()
    {
        RemoveFirstLineRight();
        AddLine(false, _backerList[_current], 25);
        BackersRight.text = _sbR.ToString();
    }

    private void DeleteAndAddBlank()
    {
        DeleteAndAddBlankLeft();
        DeleteAndAddBlankRight();
        _gaps++;
    }
    
    private void DeleteAndAddBlankLeft()
    {
        RemoveFirstLineLeft();
        AddLine(true, " ", 25);
        // Each blank side subtracts one, cancelling the increment from its own AddLine.
        _current--;
        BackersLeft.text = _sbL.ToString();
    }
    
    private void DeleteAndAddBlankRight()
    {
        RemoveFirstLineRight();
        AddLine(false, " ", 25);
        _current--;
        BackersRight.text = _sbR.ToString();
    }

    /// <summary>
    /// The left column splits text longer than MaxCharsPerLine; the right column splits text at
    /// MaxCharsPerLine or longer. Every call advances _current by one, even when a split adds two
    /// lines. Each line added also gets a CreditsLine entry, keeping builder and list in step.
    /// </summary>
    private void AddLine(bool left, string text, int size)
    {
        string open = "<size=" + size + ">";
        string close = "</size>";
        
        if (left)
        {
            if (text.Length > MaxCharsPerLine)
            {
                SplitName(text, size, left);
            }
            else
            {
                _sbL.AppendLine(open + text + close);
                _nameLengthLeft.Add(new CreditsLine(open.Length + text.Length + close.Length + Environment.NewLine.Length, size));
            }
        }
        else
        {
            if (text.Length < MaxCharsPerLine)
            {
                _sbR.AppendLine(open + text + close);
                _nameLengthRight.Add(new CreditsLine(open.Length + text.Length + close.Length + Environment.NewLine.Length, size));
            }
            else
            {
                SplitName(text, size, left);
            }
        }
        
        
        _current++;
    }
    
    private void RemoveFirstLine()
    {
        RemoveFirstLineLeft();
        RemoveFirstLineRight();
    }
    
    private void RemoveFirstLineLeft()
    {
        // Removes exactly the recorded characters of the oldest line and its entry, keeping
        // builder and list aligned; it does nothing when either is empty.
        if (_sbL.Length>0 && _nameLengthLeft.Count() > 0)
        {
            _sbL.Remove(0, _nameLengthLeft[0].NameLength);
            _nameLengthLeft.RemoveAt(0);
        }
    }
    
    private void RemoveFirstLineRight()
    {
        if (_sbR.Length > 0 && _nameLengthRight.Count() > 0)
        {
            _sbR.Remove(0, _nameLengthRight[0].NameLength);
            _nameLengthRight.RemoveAt(0);
        }
    }

    /// <summary>
    /// Splits on whitespace. Words go into the first line while the running count of word lengths,
    /// plus one per joining space, stays under MaxCharsPerLine; later words go into the second
    /// line. With a limit of 10, "Abcd Efghi Jkl" gives "Abcd Efghi" and "Jkl".
    /// </summary>
    private void SplitName(string name, int size, bool left)
    {
        string open = "<size=" + size + ">";
        string close = "</size>";
        
        string[] splitName = name.Split();
        int nameLength = 0;

        string split1 = "";
        string split2 = "";
        foreach (string s in splitName)
        {
            nameLength += s.Length;

            if (nameLength < MaxCharsPerLine)
            {
                if (split1 == "")
                {
                    split1 += s;
                }
                else
                {
                    split1 += " " + s;
                    nameLength ++;
                }
            }
            else
            {
                if (split2 == "")
                {
                    split2 += s;
                }
                else
                {
                    split2 += " " + s;
                    nameLength ++;
                }
            }
        }

        if (split2 == " ")
        {
            if (left)
            {
                _sbL.AppendLine(open + split1 + close);
                _nameLengthLeft.Add(new CreditsLine(open.Length + split1.Length + close.Length + Environment.NewLine.Length, size));
            }
            else
            {
                _sbR.AppendLine(open + split1 + close);
                _nameLengthRight.Add(new CreditsLine(open.Length + split1.Length + close.Length + Environment.NewLine.Length, size));
            }
        }
        else
        {
            // Writes both halves as separate lines, each with its own CreditsLine entry.
            if (left)
            {
                _sbL.AppendLine(open + split1 + close);
                _sbL.AppendLine(open + split2 + close);
                _nameLengthLeft.Add(new CreditsLine(open.Length + split1.Length + close.Length + Environment.NewLine.Length, size));
                _nameLengthLeft.Add(new CreditsLine(open.Length + split2.Length + close.Length + Environment.NewLine.Length, size));
            }
            else
            {
                _sbR.AppendLine(open + split1 + close);
                _sbR.AppendLine(open + split2 + close);
                _nameLengthRight.Add(new CreditsLine(open.Length + split1.Length + close.Length + Environment.NewLine.Length, size));
                _nameLengthRight.Add(new CreditsLine(open.Length + split2.Length + close.Length + Environment.NewLine.Length, size));
            }
            
            
        }
            
    }
    
    /// <summary>
    /// Loads the asset for _fileIndex and writes its heading and a size-20 spacer into both
    /// columns. It then clears _gaps and advances _fileIndex, so the next call loads the following
    /// asset.
    /// </summary>
    public void SwitchFile()
    {
        TextAsset creditsTextAsset = Texts.Find(LookForTxt);

        // Splits only on CRLF, so "a\r\nb" gives two entries; a file with plain LF endings stays
        // one entry.
        _backerList = Regex.Split(creditsTextAsset.text, "\r\n");
        _current = 0;
        
        bool LookForTxt(TextAsset g) {
            return g.name == _files[_fileIndex];
        }
        switch (_fileIndex)
        {
            case 0:
                AddLine(true, "Honorary Designer", 45);
                AddLine(false, " ", 45);
                break;
            case 1:
                AddLine(true, "Pillar of the Community", 45);
                AddLine(false, " ", 45);
                break;
            case 2:
                AddLine(true, "Beta Testers", 45);
                AddLine(false, " ", 45);
                break;
            case 3:
                AddLine(true, "Credits", 45);
                AddLine(false, " ", 45);
                break;
        }
        AddLine(true, " ", 20);
        AddLine(false, " ", 20);
        _current -= 2;
        _gaps = 0;
        _fileIndex++;
    }

    public override void Show(bool show)
    {
        base.Show(show);

        // Showing fades the start screen out over half a second and moves input blocking to the
        // credits. Hiding reverses this and calls Reset.
        if (show)
        {
            BackersCanvas.alpha = 1;
            BackersCanvas.blocksRaycasts = true;
            StartScreenCanvas.DOFade(0f, 0.5f);
            StartScreenCanvas.blocksRaycasts = false;
            return;
        }
        BackersCanvas.alpha = 0;
        BackersCanvas.blocksRaycasts = false;
        StartScreenCanvas.DOFade(1f, 0.5f);
        StartScreenCanvas.blocksRaycasts = true;
        
        Reset();
    }
}
