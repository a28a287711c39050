/*
 * Recolors TextMeshPro link spans while the mouse is over them and acts on clicks according to the
 * link ID's prefix. Update hit-tests the mouse every frame and swaps the hover and normal colors
 * by writing vertex colors directly. _lastLinkIndex remembers which link is highlighted, so only
 * changes are repainted. When the text changes, OnTextChanged forgets that index and repaints
 * every link in its normal color. OnPointerClick opens glossary entries, resources or buildings,
 * moves the camera to workers or occupants, or opens a URL or the store page.
 */
using Assets.Scripts.HelperStructs;
using Assets.Scripts.Util;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

[RequireComponent(typeof(TMP_Text))]
public class HandleGlossaryLinks : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// When set, these two colors replace the defaults, but only for links without a "gl:" or "oc:"
    /// prefix; those two prefixes always use their own settings colors.
    /// </summary>
    public bool OverrideColors;
    public Color LinkHoverColor;
    public Color LinkColor;
    
    private TMP_Text _textMeshPro;

    private bool _isHoveringLink;
    /// <summary>
    /// Index into textInfo.linkInfo of the link currently painted in its hover color, or -1 when no
    /// link is highlighted.
    /// </summary>
    private int _lastLinkIndex;


    public void Awake()
    {
        _textMeshPro = GetComponent<TMP_Text>();

        _lastLinkIndex = -1;
    }


    /// <summary>
    /// Subscribing only while enabled pairs with the removal in OnDisable, so a disabled component
    /// gets no text-change callbacks.
    /// </summary>
    public void OnEnable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
    }


    public void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
    }


    /// <summary>
    /// Passes update=false so the per-link loop does not upload the mesh each time; OnTextChanged
    /// uploads once afterwards.
    /// </summary>
    private void ResetLinkColors()
    {
        for (int i = 0; i < _textMeshPro.textInfo.linkCount; i++)
        {
            TMP_LinkInfo linkInfo  = _textMeshPro.textInfo.linkInfo[i];

            SetLinkTextColor(linkInfo, GetLinkColor(linkInfo), false);
        }
    }


    /// <summary>
    /// Prefix checks come before OverrideColors, so "gl:" and "oc:" links ignore the override. For
    /// example, "glr:5" does not start with "gl:", so resource and building links get the override
    /// or default colors.
    /// </summary>
    private Color GetHoverColor(TMP_LinkInfo link)
    {
        string linkId = link.GetLinkID();

        if (linkId.StartsWith("gl:")) return Game.Settings.TextSettings.GlossaryHoverColor;
        if (linkId.StartsWith("oc:")) return Game.Settings.TextSettings.OccupantLinkHoverColor;
        
        if (OverrideColors) return LinkHoverColor;
        
        return Game.Settings.TextSettings.DefaultLinkHoverColor;
    }


    private Color GetLinkColor(TMP_LinkInfo link)
    {
        string linkId = link.GetLinkID();

        if (linkId.StartsWith("gl:")) return Game.Settings.TextSettings.GlossaryLinkColor;
        if (linkId.StartsWith("oc:")) return Game.Settings.TextSettings.OccupantLinkColor;
        
        if (OverrideColors) return LinkColor;
        
        return Game.Settings.TextSettings.DefaultLinkColor;
    }


    private void OnTextChanged(Object obj)
    {
        // The event is raised for every TextMeshPro object, so only this component's own text is
        // handled.
        if (obj == _textMeshPro)
        {
            // The old index may not exist in the new text; resetting it keeps Update from reading
            // a stale link entry.
            _lastLinkIndex = -1;

            ResetLinkColors();

            _textMeshPro.UpdateVertexData();
        }
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        // Hit-tests the current Input System mouse position rather than eventData.position. The
        // null camera argument fits a screen-space overlay canvas.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_textMeshPro, new Vector3(Mouse.current.position.x.ReadValue(), Mouse.current.position.y.ReadValue(), 0), null);

        if (linkIndex != -1)
        {
        	TMP_LinkInfo linkInfo = _textMeshPro.textInfo.linkInfo[linkIndex];

            string linkId = linkInfo.GetLinkID();

            if (linkId.StartsWith("gl:"))
            {
                // Takes everything after the first colon, so "gl:Farming" passes "Farming" to the
                // glossary.
                string formattedGlossaryId = linkId.Substring(linkId.IndexOf(':') + 1);

                Game.SceneReferences.UIRoot.Glossary.DisplayEntry(formattedGlossaryId);
            }
            // These three tests are separate ifs, and the else-if chain below hangs off the "glo:"
            // test only. A suffix that is not a number fails TryParse, and nothing opens. A number
            // is used directly as an index into the settings list.
            if (linkId.StartsWith("glr:") && int.TryParse(linkId.Substring(linkId.IndexOf(':') + 1), out int resource))
            {
                Game.SceneReferences.UIRoot.Glossary.DisplayResource(Game.Data.World, Game.Settings.Resources[resource]);
            }
            if (linkId.StartsWith("glo:") && int.TryParse(linkId.Substring(linkId.IndexOf(':') + 1), out int building))
            {
                Game.SceneReferences.UIRoot.Glossary.DisplayBuilding(Game.Data.World, Game.Settings.OccupantSettings[building]);
            }
            
            else if (linkId.StartsWith("wk:"))
            {
                // The ID must parse as a ushort and resolve to a worker in the world; otherwise
                // the click does nothing.
                if (ushort.TryParse(linkId.Substring(linkId.IndexOf(':') + 1), out ushort workerId) &&
                    WorldUtil.GetWorker(Game.Data.World, workerId, out Worker worker))
                {
                    string linkText = linkInfo.GetLinkText();
                    string workerName = worker.Name.ToString();

                    // Under right-to-left text, the shown link text is the reversed name with a
                    // leading space, so the name is transformed the same way before the
                    // comparison.
                    if (LocalizationManager.IsRight2Left)
                        workerName = " " + workerName.ReverseString();

                    // The camera moves and selection changes only if the link text still equals
                    // the worker's current name.
                    if (linkText == workerName)
                    {
                        CameraMovementSystem.MoveCameraTowardsOccupantPosition(Game.Data.World, worker.Position,
                            worker.ID);
                        Game.Data.World.Input.SelectedEntity = worker.ID;
                    }
                }
            }
            else if (linkId.StartsWith("oc:"))
            {
                if (ushort.TryParse(linkId.Substring(linkId.IndexOf(':') + 1), out ushort occupantId) &&
                    WorldUtil.GetFieldOccupant(Game.Data.World, new FieldOccupantID(occupantId),
                        out FieldOccupant occupant))
                {
                    string linkText = linkInfo.GetLinkText();
                    string buildingName = occupant.Settings.Name.ToString();

                    // Occupant names are reversed without the leading space that is added for
                    // workers.
                    if (LocalizationManager.IsRight2Left)
                        buildingName = buildingName.ReverseString();

                    if (linkText == buildingName)
                    {
                        CameraMovementSystem.MoveCameraTowardsOccupant(Game.Data.World, occupant.ID);
                        Game.Data.World.Input.SelectedEntity = occupant.ID;
                    }
                }
            }

            else if (linkId.StartsWith("url:"))
            {
                // Everything after the first colon is handed to the OS as the URL.
                Application.OpenURL(linkId.Substring(linkId.IndexOf(':') + 1));
            }
            
            
            else if (linkId.StartsWith("wishlist"))
            {
                // This prefix has no colon, so any ID beginning with "wishlist" matches.
                SteamworkManager.ShowStorePage();
            }
        }
        
    }


    public void Update()
    {
        // Uses the same hit test as clicks, run once per frame.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_textMeshPro, new Vector3(Mouse.current.position.x.ReadValue(), Mouse.current.position.y.ReadValue(), 0), null);

        _isHoveringLink = linkIndex != -1;
        
        // Moving straight from one link to another is handled here without passing through -1: the
        // previous link is restored first, then the new one is highlighted.
        if (linkIndex != _lastLinkIndex && _isHoveringLink)
        {
            if (_lastLinkIndex != -1)
            {
                // Reset the last link
                TMP_LinkInfo linkInfo = _textMeshPro.textInfo.linkInfo[_lastLinkIndex];
                
                SetLinkTextColor(linkInfo, GetLinkColor(linkInfo));
            }

            TMP_LinkInfo linkInfo_ = _textMeshPro.textInfo.linkInfo[linkIndex];
            _lastLinkIndex = linkIndex;
            
            SetLinkTextColor(linkInfo_, GetHoverColor(linkInfo_));
        }
        
        else if (!_isHoveringLink && _lastLinkIndex != -1)
        {
            TMP_LinkInfo linkInfo = _textMeshPro.textInfo.linkInfo[_lastLinkIndex];
            SetLinkTextColor(linkInfo, GetLinkColor(linkInfo));

            _lastLinkIndex = -1;
        }
    }


    /// <summary>
    /// Each visible glyph is a quad of four vertices starting at vertexIndex in its material's
    /// mesh. All four are set so the glyph is tinted evenly. Invisible and whitespace characters
    /// have no quad to color, so they are skipped.
    /// </summary>
    void SetLinkTextColor(TMP_LinkInfo linkInfo, Color color, bool update = true)
    {
        for (int j = 0; j < linkInfo.linkTextLength; j++)
        {
            int index = linkInfo.linkTextfirstCharacterIndex + j;

            TMP_CharacterInfo charInfo = _textMeshPro.textInfo.characterInfo[index];

            if (charInfo.isVisible && !char.IsWhiteSpace(charInfo.character))
            {
                int materialIndex = charInfo.materialReferenceIndex;
                int vertexIndex = _textMeshPro.textInfo.characterInfo[index].vertexIndex;

                Color32[] vertexColors = _textMeshPro.textInfo.meshInfo[materialIndex].colors32;

                vertexColors[vertexIndex] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;

                _textMeshPro.textInfo.meshInfo[materialIndex].colors32 = vertexColors;
            }
        }

        // Callers that recolor many links pass false and upload once at the end.
        if (update)
            _textMeshPro.UpdateVertexData();
    }
}
