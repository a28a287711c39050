using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     The load screen.
/// </summary>
public class LoadScreen : MonoBehaviour
{
    /// <summary>
    ///     The fill.
    /// </summary>
    public Image Fill;

    /// <summary>
    ///     The show tips.
    /// </summary>
    public bool ShowTips;

    /// <summary>
    ///     The tip label.
    /// </summary>
    public TextMeshProUGUI TipLabel;

    public string TipIdentifier;

    public float MinimumTimeForTipVisibility;

    /// <summary>
    ///     The tips.
    /// </summary>
    private List<string> _tips;

    private float _lastTipTime;

    /// <summary>
    ///     The awake.
    /// </summary>
    public void Awake()
    {
        // The tips are the localization terms under TipIdentifier, read once when the component
        // awakes.
        _tips = LocalizationManager.GetTermsList(TipIdentifier);
        Reset();
    }

    /// <summary>
    ///     The update.
    /// </summary>
    public void Update()
    {
        if (ShowTips)
        {
            // The bar advances per frame, not by load progress. It moves 0.1 per frame up to 0.9,
            // then 0.01 per frame, and Update stops it at about 0.99.
            if (Fill.fillAmount < 0.9)
            {
                Fill.fillAmount += 0.1f;
            }
            else if (Fill.fillAmount < 0.99)
            {
                Fill.fillAmount += 0.01f;
            }

            SetRandomTip();
        }
    }

    /// <summary>
    ///     Resets this instance.
    /// </summary>
    public void Reset()
    {
        Fill.fillAmount = 0;
        if (ShowTips)
        {
            SetRandomTip();
        }
    }

    /// <summary>
    /// -1 means no tip has been shown yet, which forces the first pick regardless of the timer.
    /// </summary>
    private int _current = -1;

    /// <summary>
    /// Sets a random Tip in the Description.
    /// </summary>
    private void SetRandomTip()
    {
        // With no tip terms the label is cleared instead of indexing an empty list.
        if (_tips.Count <= 0)
        {
            TipLabel.text = "";
            return;
        }

        //only update the tip every X-seconds (for reading time).
        //Check if a new tip should be shown. Or if current tip is completed.
        if (_current == -1 || (Time.unscaledTime - _lastTipTime >= MinimumTimeForTipVisibility))
        {
            //Update time.
            _lastTipTime = Time.unscaledTime;

            // Choose a new random message.
            int index = _current;

            // Draws up to 10 times to get a tip other than the current one. With a single tip, the
            // same index is shown again after 10 draws.
            for (int i = 0; index == _current && i < 10; i++)
            {
                index = Random.Range(0, _tips.Count);
            }

            _current = index;

            // The label holds the translated text; _tips stores only the term keys.
            TipLabel.text = LocalizationManager.GetTermTranslation(_tips[index]);
        }
    }
}
