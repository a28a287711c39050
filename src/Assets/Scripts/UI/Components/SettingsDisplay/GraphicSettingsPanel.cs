/*
 * Presents seven graphics options as value choosers, fills them from GameSettings, and writes the
 * chosen values back. Showing the panel runs Init, which builds each chooser's option list,
 * selects the values stored in GameSettings.Instance and sets up navigation. ApplySettings copies
 * every selection into GameSettings and calls ApplyGraphicSettings only after all fields are
 * written. RevertSettings reloads the stored values, while ResetToDefaultSettings loads defaults
 * and applies them at once. GameResolution wraps a Unity Resolution so sizes can be compared,
 * sorted, deduplicated and shown as text.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public class GraphicSettingsPanel : SubSettingsPanel
    {
        public ValueChooser ResolutionChooser;
        public ValueChooser FullscreenChooser;
        public ValueChooser FPSChooser;
        public ValueChooser VSyncChooser;
        public ValueChooser ShadowChooser;
        public ValueChooser AAChooser;
        public ValueChooser TextureChooser;

        public override void Init()
        {
            // The resolution list is rebuilt on every Init from the stored size plus every size
            // the display reports; see GetAllResolutions.
            ResolutionChooser.Init("StartScene/Settings/Graphics/Resolution", GameResolution.GetAllResolutions());
            ShadowChooser.Init("StartScene/Settings/Graphics/Shadows", new List<bool> { true, false });
            AAChooser.Init("StartScene/Settings/Graphics/AntiAliasing", new List<EAntiAliasingMode> { EAntiAliasingMode.Off, EAntiAliasingMode.Normal, EAntiAliasingMode.High });
            FullscreenChooser.Init("StartScene/Settings/Graphics/FullScreen", new List<FullScreenMode> { FullScreenMode.ExclusiveFullScreen, FullScreenMode.FullScreenWindow, FullScreenMode.Windowed });
            TextureChooser.Init("StartScene/Settings/Graphics/TextureQuality", new List<ETextureQuality> { ETextureQuality.Low, ETextureQuality.Medium, ETextureQuality.High });
            VSyncChooser.Init("StartScene/Settings/Graphics/VSync", new List<object> { true, false });
            // Only width and height are set; GameResolution equality ignores everything else, so
            // this value can equal a list entry built from a full display Resolution.
            Resolution res = new Resolution() { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth };
            FPSChooser.Init("StartScene/Settings/Graphics/MaxFPS", new List<int> { 30, 60, 75, 100, 120, 144, 180, 200, 240 });
            ResolutionChooser.SetSelectedValue(new GameResolution(res));
            FullscreenChooser.SetSelectedValue(GameSettings.Instance.ScreenMode);
            VSyncChooser.SetSelectedValue(GameSettings.Instance.VSync);
            ShadowChooser.SetSelectedValue(GameSettings.Instance.Shadows);
            AAChooser.SetSelectedValue(GameSettings.Instance.AntiAliasingMode);
            FPSChooser.SetSelectedValue(GameSettings.Instance.TargetFPS);
            TextureChooser.SetSelectedValue(GameSettings.Instance.TextureQuality);
            SetupNavigation();
            FirstSelected = ResolutionChooser.gameObject;
        }

        /// <summary>
        /// Chains the seven choosers in the order Resolution, Fullscreen, FPS, VSync, Shadows,
        /// AntiAliasing, Texture: the third argument links to the previous chooser and the fifth to
        /// the next, the other two links stay null, and the ends have nothing beyond them.
        /// </summary>
        protected override void SetupNavigation()
        {
            SetNavigation(ResolutionChooser.gameObject, null, null, null, FullscreenChooser.gameObject);
            SetNavigation(FullscreenChooser.gameObject, null, ResolutionChooser.gameObject, null, FPSChooser.gameObject);
            SetNavigation(FPSChooser.gameObject, null, FullscreenChooser.gameObject, null, VSyncChooser.gameObject);
            SetNavigation(VSyncChooser.gameObject, null, FPSChooser.gameObject, null, ShadowChooser.gameObject);
            SetNavigation(ShadowChooser.gameObject, null, VSyncChooser.gameObject, null, AAChooser.gameObject);
            SetNavigation(AAChooser.gameObject, null, ShadowChooser.gameObject, null, TextureChooser.gameObject);
            SetNavigation(TextureChooser.gameObject, null, AAChooser.gameObject, null, null);
        }

        /// <summary>
        /// Forwards the update to each chooser; the world argument is not used here.
        /// </summary>
        public override void UpdateUi(World world)
        {
            FullscreenChooser.UpdateUi();
            VSyncChooser.UpdateUi();
            FPSChooser.UpdateUi();
            ResolutionChooser.UpdateUi();
            ShadowChooser.UpdateUi();
            AAChooser.UpdateUi();
            TextureChooser.UpdateUi();
        }

        /// <summary>
        /// Each GetSelectedValue type argument matches the type of the values given to that chooser
        /// in Init; the resolution is split into the two stored fields before ApplyGraphicSettings
        /// runs.
        /// </summary>
        public override void ApplySettings()
        {
            GameResolution resolution = ResolutionChooser.GetSelectedValue<GameResolution>();
            GameSettings.Instance.ScreenHeight = resolution.Height;
            GameSettings.Instance.ScreenWidth = resolution.Width;
            GameSettings.Instance.ScreenMode = FullscreenChooser.GetSelectedValue<FullScreenMode>();
            GameSettings.Instance.VSync = VSyncChooser.GetSelectedValue<bool>();
            GameSettings.Instance.Shadows = ShadowChooser.GetSelectedValue<bool>();
            GameSettings.Instance.AntiAliasingMode = AAChooser.GetSelectedValue<EAntiAliasingMode>();
            GameSettings.Instance.TargetFPS = FPSChooser.GetSelectedValue<int>();
            GameSettings.Instance.TextureQuality = TextureChooser.GetSelectedValue<ETextureQuality>();
            GameSettings.Instance.ApplyGraphicSettings();
        }

        /// <summary>
        /// Restores every chooser to what GameSettings currently holds and clears change flags
        /// without calling ApplySettings, so anything chosen since the last apply is discarded.
        /// </summary>
        public override void RevertSettings()
        {
            Resolution res = new Resolution() { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth };
            ResolutionChooser.SetSelectedValue(new GameResolution(res));
            FullscreenChooser.SetSelectedValue(GameSettings.Instance.ScreenMode);
            FPSChooser.SetSelectedValue(GameSettings.Instance.TargetFPS);
            VSyncChooser.SetSelectedValue(GameSettings.Instance.VSync);
            AAChooser.SetSelectedValue(GameSettings.Instance.AntiAliasingMode);
            ShadowChooser.SetSelectedValue(GameSettings.Instance.Shadows);
            TextureChooser.SetSelectedValue(GameSettings.Instance.TextureQuality);
            ResetWasChanged();
        }

        /// <summary>
        /// Resolution resets to Screen.currentResolution rather than a stored default; the other
        /// six values come from GameSettings.Instance.Default. ApplySettings runs before
        /// ResetWasChanged, so the defaults take effect at once and the panel then reports no
        /// pending change.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            DefaultSettings def = GameSettings.Instance.Default;
            ResolutionChooser.SetSelectedValue(GameResolution.CurrentResolution);
            FullscreenChooser.SetSelectedValue(def.ScreenMode);
            VSyncChooser.SetSelectedValue(def.VSync);
            FPSChooser.SetSelectedValue(def.TargetFPS);
            AAChooser.SetSelectedValue(def.AntiAliasingMode);
            ShadowChooser.SetSelectedValue(def.Shadows);
            TextureChooser.SetSelectedValue(def.TextureQuality);
            ApplySettings();
            ResetWasChanged();
        }

        /// <summary>
        /// True if any chooser reports a change; the || chain stops at the first one that does.
        /// </summary>
        public override bool WasChanged()
        {
            return ResolutionChooser.WasChanged()
                || FullscreenChooser.WasChanged()
                || VSyncChooser.WasChanged()
                || AAChooser.WasChanged()
                || FPSChooser.WasChanged()
                || TextureChooser.WasChanged()
                || ShadowChooser.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ResolutionChooser.ResetChanged();
            FullscreenChooser.ResetChanged();
            VSyncChooser.ResetChanged();
            AAChooser.ResetChanged();
            ShadowChooser.ResetChanged();
            FPSChooser.ResetChanged();
            TextureChooser.ResetChanged();
        }
    }

    /// <summary>
    /// Width and Height alone define equality and order, and ToString gives text such as "1920 x
    /// 1080".
    /// </summary>
    public struct GameResolution : IEquatable<GameResolution>, IComparable<GameResolution>
    {
        public int Width;
        public int Height;
        private readonly Resolution _res;

        public GameResolution(Resolution res)
        {
            Width = res.width;
            Height = res.height;
            _res = res;
        }

        /// <summary>
        /// Refresh rate and other Resolution data are not compared, so two display modes of the
        /// same size are equal.
        /// </summary>
        public bool Equals(GameResolution other)
        {
            return Width == other.Width && Height == other.Height;
        }

        /// <summary>
        /// Orders by width, then height: 1280x1024 sorts before 1920x1080, and 1920x1080 before
        /// 1920x1200.
        /// </summary>
        public int CompareTo(GameResolution other)
        {
            int sorted = Width.CompareTo(other.Width);
            if (sorted != 0) return sorted;
            return Height.CompareTo(other.Height);
        }

        public override bool Equals(object obj)
        {
            return obj is GameResolution other && Equals(other);
        }

        public override string ToString()
        {
            return Width + " x " + Height;
        }

        /// <summary>
        /// A new value is read from Screen.currentResolution on every access.
        /// </summary>
        public static GameResolution CurrentResolution => new GameResolution(Screen.currentResolution);

        /// <summary>
        /// Starts with the size saved in GameSettings so it is always an option even when the
        /// display does not report it, then adds each display resolution not yet present (Contains
        /// uses Equals, so a size listed at several refresh rates appears once) and sorts
        /// ascending. Example: stored 1600x900 and reported 1920x1080@60, 1920x1080@144 and
        /// 1280x720 give 1280x720, 1600x900, 1920x1080.
        /// </summary>
        public static List<GameResolution> GetAllResolutions()
        {
            List<GameResolution> resolutions = new List<GameResolution>();
            resolutions.Add(new GameResolution(new Resolution() { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth }));
            foreach (Resolution resolution in Screen.resolutions)
            {
                GameResolution gameResolution = new GameResolution(resolution);
                if (!resolutions.Contains(gameResolution)) resolutions.Add(gameResolution);
            }
            resolutions.Sort();
            return resolutions;
        }
    }
}
