/*
 * Holds a news entry's title, text, image URL and link plus a set of flags that other code reads
 * and writes through the getter and setter pairs; the panel itself downloads nothing. Show parses
 * a mode string into DisplayMode and makes the panel visible only for prod. SetVisibility changes
 * the active state only once a sprite has been assigned, so a panel without an image stays as it
 * was.
 */
using I2.Loc;
using System;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

public class NewsPanel : PanelBase
{
    [SerializeField] private TextMeshProUGUI _newsTitle;
    [SerializeField] private TextMeshProUGUI _newsText;
    [SerializeField] private Image _img;
    public string Title;
    public string Text;
    public string ImageURL;
    public string Link;
    public string ShowMode;  // dev or prod
    private bool _isDownloading;
    private bool _urlIsSet;
    private bool _networkProblem;
    private bool _imgIsDirty;
    public override void Init(World world) { }

    public bool GetIsDownloading() { return _isDownloading; }
    public void SetIsDownLoading(bool val) { _isDownloading = val; }

    public bool GetUrlIsSet() { return _urlIsSet; }
    
    public bool GetNetworkProblem() { return _networkProblem; }
    public void SetNetworkProblem(bool val) { _networkProblem = val; }

    public bool GetImgIsDirty() { return _imgIsDirty; }
    public void SetImgIsDirty(bool val) { _imgIsDirty = val; }

    public bool SpriteIsSet() 
    { 
        if (_img.sprite != null) 
        { 
            return true; 
        }
        return false; 
    }
    
    public void SetSprite(Sprite sprite) { _img.sprite = sprite; }

    /// <summary>
    /// Resets only the URL flag; the other flags and any assigned sprite keep their values.
    /// </summary>
    public void Init() { _urlIsSet = false; }

    public void SetVisibility(bool visible) 
    {   
        if (SpriteIsSet())
        {
            gameObject.SetActive(visible);
        }
    }
    public void Show(string mode)
    {
        DisplayMode tmpMode;
        // The one-argument Enum.TryParse is case-sensitive, so "Prod" fails and nothing happens,
        // while "prod" or the numeric string "1" shows the panel. Show never hides the panel.
        if (Enum.TryParse(mode, out tmpMode) && tmpMode != DisplayMode.dev)
        {
            if (tmpMode == DisplayMode.prod) { SetVisibility(true); }
        } 
    }

    private void OnDisable()
    {
       
    }

    public override void UpdateUi(World world)
    {
        
    }

    public enum DisplayMode
    {       
        dev,
        prod
    }
}
