/*
 * Shows the scrolling credits screen, built from text assets. Show(true) hides the start screen
 * canvas and starts FillCredits, which clears earlier credit blocks and then adds, for each asset,
 * a localized tier title and containers of up to 20 names each, yielding a frame between
 * containers. UpdateUi auto-scrolls the list until the player scrolls or presses any key, which
 * reveals the scrollbar and play button; the play button resumes auto-scrolling. Show(false)
 * restores the start screen and resets the scroll position and controls.
 */
using Assets.Scripts.Components.StartScreen;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Rnd = UnityEngine.Random;
using System.Collections;
using I2.Loc;


public class BackersPanel : PanelBase
{
    public ExposedButton BackButton;
    public ExposedButton PlayButton;


    public CanvasGroup BackersCanvas;
    public CanvasGroup StartScreenCanvas;

    public ScrollRect ScrollRect;
    public Transform BackersParent;
    public BackersContainer BackersContainerPrefab;
    public BackersTitle BackersTitlePrefab;

    public List<TextAsset> Texts;

    private bool _cinematicScroll;

    private string _currentLanguage;

    public void Init(StartScreenUi startScreenUi)
    {
        _cinematicScroll = true;
        BackersCanvas.alpha = 0;
        FirstSelected = BackButton.gameObject;

        _parentUi = startScreenUi;

        // Zero scale plus inactive keeps the play button invisible until the player scrolls
        // manually; the scrollbar is hidden by scale alone.
        PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
        PlayButton.SetActive(false);
        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
    }

    private IEnumerator FillCredits()
    {
        _currentLanguage = LocalizationManager.CurrentLanguageCode;
        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
        foreach (Transform t in BackersParent.transform)
        {
            // Only generated blocks and titles are removed; other children of BackersParent stay.
            // Destroy is deferred to the end of the frame, so it does not disturb this loop.
            if (t.GetComponent<BackersContainer>() != null)
            {
                Destroy(t.gameObject);
            }

            if (t.GetComponent<BackersTitle>() != null)
            {
                Destroy(t.gameObject);
            }
        }


        foreach (TextAsset t in Texts)
        {
            // Yielding the nested enumerator makes Unity run it to completion before the next
            // asset, so sections appear in list order.
            yield return FillContainers(t);
        }
    }

    private IEnumerator FillContainers(TextAsset textAsset)
    {
        // The asset's name selects the section heading in GetBackerTier.
        string backerString = textAsset.name;

        BackersTitle title = Instantiate(BackersTitlePrefab, BackersParent);
        title.Title.text = GetBackerTier(backerString);

        // Splits only on CRLF, giving one name per line.
        string[] backers = Regex.Split(textAsset.text, "\r\n");


        //Make two long list for both rects, 10 lines each
        StringBuilder backersLeft = new StringBuilder();
        StringBuilder backersRight = new StringBuilder();

        // assign 10 lines to each container rect
        int i = 0;
        // Each pass fills one container with 20 names, 10 per column, and yields so containers are
        // spread across frames. With 45 names, passes run at i 0 and 20 and cover names 0 to 39.
        for (i = 0; i < backers.Length - 20; i += 20)
        {
            for (int j = 0; j < 10; j++)
            {
                backersLeft.AppendLine(backers[i + j]);
                backersRight.AppendLine(backers[i + j + 10]);
            }

            BackersContainer bCont = Instantiate(BackersContainerPrefab, BackersParent);
            bCont.BackersRectLeft.text = backersLeft.ToString();
            bCont.BackersRectRight.text = backersRight.ToString();
            backersLeft.Clear();
            backersRight.Clear();
            yield return true;
        }

        // At most 20 names remain: the first 10 go left and the rest go right. With 45 names,
        // names 40 to 44 all go to the left column.
        int tillIndex = i;
        while (i < backers.Length)
        {
            if (i < tillIndex + 10)
                backersLeft.AppendLine(backers[i]);
            else
                backersRight.AppendLine(backers[i]);
            i++;
        }

        BackersContainer bCont2 = Instantiate(BackersContainerPrefab, BackersParent);
        bCont2.BackersRectLeft.text = backersLeft.ToString();
        bCont2.BackersRectRight.text = backersRight.ToString();
        backersLeft.Clear();
        backersRight.Clear();
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;

        if (BackButton.Pressed())
        {
            Show(false);
            return;
        }

        if (PlayButton.Pressed())
        {
            PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
            PlayButton.SetActive(false);
            _cinematicScroll = true;
            ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
        }

        // Any scroll-wheel, key or mouse-button input ends auto-scroll and shows the play button
        // and scrollbar. This check runs after the play button check, so it wins when both happen
        // in one frame.
        if (Input.mouseScrollDelta.y != 0f || Input.anyKey)
        {
            _cinematicScroll = false;
            PlayButton.transform.localScale = new Vector3(1.1488f, 1.1488f, 1.1488f);
            PlayButton.SetActive(true);
            ScrollRect.verticalScrollbar.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        if (_cinematicScroll)
        {
            // Moves the content up 50 units per second of scaled time.
            ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x,
                ScrollRect.content.localPosition.y + Time.deltaTime * 50f, ScrollRect.content.localPosition.z);
        }
    }

    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            // Stops a fill still running from an earlier show before a new one clears and rebuilds
            // the blocks.
            StopAllCoroutines();
            StartCoroutine(FillCredits());
            BackersCanvas.alpha = 1;
            BackersCanvas.blocksRaycasts = true;
            StartScreenCanvas.alpha = 0;
            _cinematicScroll = true;
        }
        else
        {
            BackersCanvas.alpha = 0;
            BackersCanvas.blocksRaycasts = false;
            StartScreenCanvas.alpha = 1;
            StartScreenCanvas.blocksRaycasts = true;
            Reset();
        }
    }

    private void Reset()
    {
        // Returns the content to y 540 and restores the hidden controls and auto-scroll for the
        // next show.
        ScrollRect.content.localPosition =
            new Vector3(ScrollRect.content.localPosition.x, 540, ScrollRect.content.localPosition.z);
        PlayButton.transform.localScale = new Vector3(0f, 0f, 0f);
        PlayButton.SetActive(false);
        ScrollRect.verticalScrollbar.transform.localScale = new Vector3(0f, 0f, 0f);
        _cinematicScroll = true;
    }

    private string GetBackerTier(string tierName)
    {
        switch (tierName)
        {
            case "honorary_designer":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/HonoraryDesigner");
            case "pillar_of_community":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/PillarOfCommunity");
            case "beta_tester":
                return LocalizationManager.GetTermTranslation("StartScene/Credits/BetaTester");
            case "credits":
                return LocalizationManager.GetTermTranslation("StartScene/MainMenu/Credits");
            default:
                // Unknown asset names get an empty heading.
                return "";
        }
    }

    public override void Init(World world)
    {
    }
}
