namespace Slipways.General.UserConfiguration
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Meve.Enums;
    using Meve.Worlds;
    using Meve.Worlds.Services;
    using Slipways.General.Audio;
    using Slipways.General.Audio.Highlights;
    using Slipways.General.Canvases;
    using Slipways.General.GameData;
    using Slipways.General.Keybindings;
    using Slipways.General.Localizations;
    using Slipways.Main.Empires;
    using Slipways.Main.Empires.Views;
    using Slipways.Rendering.DetailLevels;
    using UnityEngine;
    using UnityEngine.Rendering.Universal;

    /// <summary>Provides a definition of every setting in the game.</summary>
    public static class SettingKinds
    {
        /// <summary>Master volume in the game.</summary>
        public static readonly Setting<float> MasterVolume = VolumeSetting(id: "masterVolume", variable: "MasterVolume");

        /// <summary>Volume for the music.</summary>
        public static readonly Setting<float> MusicVolume = VolumeSetting(id: "musicVolume", variable: "MusicVolume");

        /// <summary>Volume for sound effects.</summary>
        public static readonly Setting<float> SoundVolume = VolumeSetting(id: "soundVolume", variable: "SoundVolume");

        /// <summary>Post-processing detail level setting.</summary>
        public static readonly Setting<PostprocessingLevel> Postprocessing = GraphicsSetting(
            id: "postprocessing_quality",
            defaultValue: PostprocessingLevel.High,
            lowDefault: PostprocessingLevel.Low);

        /// <summary>Antialiasing detail level setting.</summary>
        public static readonly Setting<AntialiasingLevel> Antialiasing = GraphicsSetting(
            id: "antialiasing_quality",
            defaultValue: AntialiasingLevel.Normal,
            lowDefault: AntialiasingLevel.Off);

        /// <summary>Background detail level setting.</summary>
        public static readonly Setting<BackgroundLevel> Background = GraphicsSetting(
            id: "background_quality",
            defaultValue: BackgroundLevel.Medium,
            lowDefault: BackgroundLevel.Low);

        /// <summary>UI scale setting.</summary>
        public static readonly Setting<float> UIScale = new()
        {
            ID = "uiScale",
            DefaultValue = () => 1.0f,
            Applier = (world, f) => world.Services.Get<CanvasService>().UIScale = f,
            Groups = new[] { SettingGroup.UI, SettingGroup.Accessibility },
            Scope = new SettingScope.NumberRange(start: 0.7f, end: 1.25f, steps: 11) { ValueFormat = SettingScope.NumberRange.PercentageFormat }
        };

        /// <summary>Language setting.</summary>
        public static readonly Setting<string> Language = new()
        {
            ID = "language",
            DefaultValue = () => "english",
            Applier = (world, languageID) =>
            {
                // The language ID becomes a resource path under this prefix, so "english" loads
                // "localization/english". Only IDs offered by the language scope are expected
                // here.
                const string Prefix = "localization/";
                var languagePath = Prefix + languageID;
                world.Services
                    .Get<GameSetupService>().LoadLanguage(languagePath);
            },
            Scope = new SettingScope.LanguageScope(),
            Group = SettingGroup.UI
        };

        /// <summary>Resolution setting.</summary>
        public static readonly Setting<string> Resolution = new()
        {
            ID = "resolution",
            DefaultValue = () => $"{Screen.currentResolution.width}x{Screen.currentResolution.height}",
            Applier = (_, res) => { },
            Group = SettingGroup.Video,
            Scope = null, // determined from supported Unity set of resolutions,
            IsDelayedUntilCommit = true
        };

        /// <summary>Fullscreen mode setting.</summary>
        public static readonly Setting<FSMode> FullscreenMode = new()
        {
            ID = "screenMode",
            DefaultValue = () => (FSMode)Screen.fullScreenMode,
            Applier = (_, fs) => { },
            Group = SettingGroup.Video,
            Scope = SettingScope.RichEnums<FSMode>(),
            IsDelayedUntilCommit = true
        };

        /// <summary>When set to true, limits the game to main menu and ingame UI updatable at 30 FPS.</summary>
        public static readonly Setting<bool> LowFpsMode = new()
        {
            ID = "lowFpsMode",
            DefaultValue = () => false,
            Applier = (world, limit) =>
            {
                // A vSyncCount of 2 presents every second vertical blank, so a 60 Hz display runs
                // at 30 FPS; 1 syncs to every blank. The result therefore depends on the monitor's
                // refresh rate: on a 120 Hz display the limited mode gives 60 FPS, not 30.
                QualitySettings.vSyncCount = limit ? 2 : 1;
            },
            Groups = new[] { SettingGroup.Video, SettingGroup.Accessibility },
            Scope = SettingScope.Checkbox
        };

        /// <summary>Tutorials display setting.</summary>
        public static readonly Setting<bool> DisplayTutorials = new()
        {
            ID = "showTutorials",
            DefaultValue = () => true,
            Group = SettingGroup.UI,
            Scope = SettingScope.Checkbox
        };

        /// <summary>Mute the game in background setting.</summary>
        public static readonly Setting<bool> MuteInBackground = new()
        {
            ID = "muteInBackground",
            DefaultValue = () => true,
            Group = SettingGroup.Audio,
            Scope = SettingScope.Checkbox
        };

        /// <summary>No Dexterity probes setting.</summary>
        public static readonly Setting<bool> NoDexterityProbes = new()
        {
            ID = "noDexterityProbes",
            DefaultValue = () => false,
            Groups = new[] { SettingGroup.UI, SettingGroup.Accessibility },
            Scope = SettingScope.Checkbox
        };

        /// <summary>De/activates months in date in favor of dates with numbers.</summary>
        public static readonly Setting<bool> NumberedMonths = new()
        {
            ID = "numberedMonths",
            DefaultValue = () => false,
            Group = SettingGroup.UI,
            Scope = SettingScope.Checkbox,
            Applier = (world, _) =>
            {
                // Either link in this chain may be absent, for example in the main menu with no
                // empire in the world, and then the applier does nothing. The HUD rebuilds its
                // text so the new date format shows immediately.
                world.Any<Empire>()?
                    .View<VResourcesHUD>()?.SetupLanguageAndSettingsDependent();
            }
        };

        /// <summary>Show the progress of a resource as a time.</summary>
        public static readonly Setting<bool> ShowAsTimeLeft = new()
        {
            ID = "showAsTimeLeft",
            DefaultValue = () => false,
            Group = SettingGroup.UI,
            Scope = SettingScope.Checkbox,
            Applier = (world, _) =>
            {
                // This uses the same HUD refresh as NumberedMonths, because both settings change
                // how the resource HUD formats its values. Outside a game the null checks make it
                // a no-op.
                world.Any<Empire>()?
                    .View<VResourcesHUD>()?.SetupLanguageAndSettingsDependent();
            }
        };

        /// <summary>Undo banners setting.</summary>
        public static readonly Setting<bool> UndoBanners = new()
        {
            ID = "undoBanners",
            DefaultValue = () => true,
            Group = SettingGroup.UI,
            Scope = SettingScope.Checkbox,
            Applier = (_, _) => { }
        };

        /// <summary>Behavior of left mouse button setting.</summary>
        public static readonly Setting<DragBinding> LeftDrag = new()
        {
            ID = "leftDrag",
            DefaultValue = () => DragBinding.LaunchProbe,
            Applier = (_, _) => { },
            Group = SettingGroup.Controls,
            Scope = SettingScope.RichEnums<DragBinding>()
        };

        /// <summary>Behavior of right mouse button setting.</summary>
        public static readonly Setting<DragBinding> RightDrag = new()
        {
            ID = "rightDrag",
            DefaultValue = () => DragBinding.ScrollMap,
            Applier = (_, _) => { },
            Group = SettingGroup.Controls,
            Scope = SettingScope.RichEnums<DragBinding>()
        };

        /// <summary>Behavior of middle mouse button setting.</summary>
        public static readonly Setting<DragBinding> MiddleDrag = new()
        {
            ID = "middleDrag",
            DefaultValue = () => DragBinding.DoNothing,
            Applier = (_, _) => { },
            Group = SettingGroup.Controls,
            Scope = SettingScope.RichEnums<DragBinding>()
        };

        /// <summary>Minimizes smooth motion setting.</summary>
        public static readonly Setting<bool> MinimizeMotion = new()
        {
            ID = "minimizeMotion",
            DefaultValue = () => false,
            Applier = (_, _) => { },
            Group = SettingGroup.Accessibility,
            Scope = SettingScope.Checkbox
        };

        /// <summary>Disables smooth drag in the galaxy map but keeps single jumps smooth.</summary>
        public static readonly Setting<bool> MinimizeDrags = new()
        {
            ID = "minimizeDrags",
            DefaultValue = () => false,
            Applier = (_, _) => { },
            Group = SettingGroup.Accessibility,
            Scope = SettingScope.Checkbox
        };

        /// <summary>Toggle mode setting.</summary>
        public static readonly Setting<bool> AltToggle = new()
        {
            ID = "altToggle",
            DefaultValue = () => false,
            Applier = (_, _) => { },
            Groups = new[] { SettingGroup.UI, SettingGroup.Accessibility },
            Scope = SettingScope.Checkbox
        };

        /// <summary>Soundtrack setting.</summary>
        public static readonly Setting<SoundtrackVersion> Soundtrack = new()
        {
            ID = "soundtrackVersion",
            DefaultValue = () => SoundtrackVersion.SoundtrackOriginal,
            Applier = (world, stv) => world.Any<IngameMusic>()?.ReloadMusic(),
            Groups = new[] { SettingGroup.Audio },
            Scope = SettingScope.RichEnums<SoundtrackVersion>()
        };

        /// <summary>The key binding for undo the last action.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyUndo = KeySetting(id: "kUndo", default1: KeyCode.U, default2: KeyCode.Backspace);

        /// <summary>The key binding for skipping current actions or menus.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeySkipTurn = KeySetting(id: "kSkipTurn", default1: KeyCode.Return);

        /// <summary>The key bindings for scrolling the galaxy map left.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyScrollLeft = KeySetting(id: "kScrollLeft", KeyCode.A, KeyCode.LeftArrow);

        /// <summary>The key bindings for scrolling the galaxy map right.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyScrollRight = KeySetting(id: "kScrollRight", KeyCode.D, KeyCode.RightArrow);

        /// <summary>The key bindings for scrolling the galaxy map up.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyScrollUp = KeySetting(id: "kScrollUp", KeyCode.W, KeyCode.UpArrow);

        /// <summary>The key bindings for scrolling the galaxy map down.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyScrollDown = KeySetting(id: "kScrollDown", KeyCode.S, KeyCode.DownArrow);

        /// <summary>The key bindings for zooming out from the galaxy map.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyZoomOut = KeySetting(id: "kZoomOut", KeyCode.Q, KeyCode.PageDown);

        /// <summary>The key bindings for zooming in on the galaxy map.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyZoomIn = KeySetting(id: "kZoomIn", KeyCode.E, KeyCode.PageUp);

        /// <summary>The key bindings for opening the build menu.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyBuild = KeySetting(id: "kBuild", KeyCode.B);

        /// <summary>The key bindings for opening the technology menu.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyTechnology = KeySetting(id: "kTechnology", KeyCode.T);

        /// <summary>The key bindings for opening the information menu.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyInformation = KeySetting(id: "kInformation", KeyCode.I);

        /// <summary>The key bindings for the help function.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyHelp = KeySetting(id: "kHelp", KeyCode.LeftAlt, default2: KeyCode.Mouse2);

        /// <summary>The key bindings for toggling the colonization overlay.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyColonizationOverlay = KeySetting(id: "kColonizationOverlay", KeyCode.LeftControl);

        /// <summary>The key bindings for launching a probe.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyProbe = KeySetting(id: "kProbe", KeyCode.F);

        /// <summary>The key bindings for toggling the standard lens.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyView0 = KeySetting(
            id: "kView0",
            default1: KeyCode.Alpha0,
            label: Localization.LS("ui.lens.standard"));

        /// <summary>The key bindings for toggling the happiness lens.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyView9 = KeySetting(
            id: "kView9",
            default1: KeyCode.Alpha9,
            label: Localization.LS("ui.lens.happiness"));

        /// <summary>The key bindings for toggling the money lens.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyView8 = KeySetting(
            id: "kView8",
            default1: KeyCode.Alpha8,
            label: Localization.LS("ui.lens.money"));

        /// <summary>The key bindings for toggling the "needs products" lens.</summary>
        public static readonly Setting<TwoSlotKeyBinding> KeyView7 = KeySetting(
            id: "kView7",
            default1: KeyCode.Alpha7,
            label: Localization.LS("ui.lens.needs_products"));

        /// <summary>Contains all settings.</summary>
        public static readonly Setting[] All =
        {
            MasterVolume,
            MusicVolume,
            SoundVolume,
            Soundtrack,
            MuteInBackground,
            Language,
            UIScale,
            DisplayTutorials,
            NoDexterityProbes,
            NumberedMonths,
            ShowAsTimeLeft,
            UndoBanners,
            AltToggle,
            LeftDrag,
            RightDrag,
            MiddleDrag,
            KeyUndo,
            KeySkipTurn,
            KeyScrollUp,
            KeyScrollLeft,
            KeyScrollDown,
            KeyScrollRight,
            KeyZoomOut,
            KeyZoomIn,
            KeyProbe,
            KeyBuild,
            KeyTechnology,
            KeyInformation,
            KeyHelp,
            KeyColonizationOverlay,
            KeyView0,
            KeyView9,
            KeyView8,
            KeyView7,
            MinimizeMotion,
            MinimizeDrags,
            FullscreenMode,
            Resolution,
            Background,
            Antialiasing,
            Postprocessing,
            LowFpsMode,
        };

        /// <summary>Contains all key binding settings.</summary>
        public static readonly Setting<TwoSlotKeyBinding>[] AllKeyBindings =
        {
            KeyUndo,
            KeySkipTurn,
            KeyScrollUp,
            KeyScrollLeft,
            KeyScrollDown,
            KeyScrollRight,
            KeyZoomOut,
            KeyZoomIn,
            KeyBuild,
            KeyTechnology,
            KeyInformation,
            KeyHelp,
            KeyColonizationOverlay,
            KeyProbe,
        };

        /// <summary>
        /// This builds one graphics detail setting in the Video group. Its choices are every
        /// declared value of T, labelled by each value's localized label, and applying it hands the
        /// value to the world's GraphicsDetailService.
        /// </summary>
        private static Setting<T> GraphicsSetting<T>(string id, T defaultValue, T lowDefault)
            where T : GraphicsDetailEnum => new()
            {
                ID = id,
                Group = SettingGroup.Video,
                DefaultValue = () =>
                {
                    // This default is recomputed each time DefaultValue is invoked, and every
                    // graphics setting performs the assessment separately. A machine judged
                    // low-end gets the low default for all three graphics settings at once.
                    var useLowLevel = GraphicsEstimation.ShouldUseLowLevelSettings();
                    // The assessment result is written to the player log so a wrong default on a
                    // given machine can be traced afterwards.
                    Debug.Log("GPU assessment: " + useLowLevel);
                    if (useLowLevel)
                    {
                        // The low-end default is chosen only when the GPU assessment says so.
                        // Otherwise the regular default is used.
                        return lowDefault;
                    }

                    return defaultValue;
                },
                Scope = new SettingScope.EnumScope<T>(RichEnum.AllValuesOfType<T>(), v => v.LLabel),
                Applier = (world, v) => v.Apply(world.Services.Get<GraphicsDetailService>())
            };

        /// <summary>
        /// default2 is optional, so a binding can start with a single key and an empty second slot.
        /// label replaces the standard setting label, which is how the lens bindings get lens
        /// names. Applying a binding has no immediate effect; the stored value is what matters.
        /// </summary>
        private static Setting<TwoSlotKeyBinding> KeySetting(string id, KeyCode default1, KeyCode? default2 = null, LocalizedString label = null) =>
            new()
            {
                ID = id,
                DefaultValue = () => new TwoSlotKeyBinding(default1, default2),
                LabelOverride = label,
                Applier = (_, fs) => { },
                Group = SettingGroup.Controls,
                Scope = new SettingScope.KeyBindingScope()
            };

        /// <summary>
        /// All three volume sliders share a 0..1 range in 20 steps of 5%, shown as percentages,
        /// with a default of 90%. variable names the exposed parameter on the main audio mix that
        /// the slider drives, so it must match a parameter exposed on that mixer.
        /// </summary>
        private static Setting<float> VolumeSetting(string id, string variable) =>
            new()
            {
                ID = id,
                Group = SettingGroup.Audio,
                DefaultValue = () => 0.90f,
                Scope = new SettingScope.NumberRange(
                    start: 0f,
                    end: 1f,
                    steps: 20)
                {
                    ValueFormat = SettingScope.NumberRange.PercentageFormat
                },
                Applier = SoundMixApplier(variable)
            };

        /// <summary>
        /// The applier looks up the mixer on each call rather than capturing it, so it always uses
        /// the AudioService of the world it is given.
        /// </summary>
        private static Action<World, float> SoundMixApplier(string variable)
            => (world, volume) =>
            {
                // SetFloat addresses the exposed parameter by name.
                var mix = world.Services.Get<AudioService>().mainMix;
                var db = VolumeToDecibelAttenuation(volume);
                mix.SetFloat(variable, db);
            };

        /// <summary>
        /// Maps a linear 0..1 slider value to mixer attenuation in decibels, where each halving of
        /// the volume costs 10 dB. For example, 1.0 gives 0 dB, 0.5 gives -10 dB, 0.25 gives -20 dB
        /// and the default 0.9 gives about -1.5 dB. Values below 0.001 are pinned to -80 dB,
        /// because Log would head to negative infinity at zero, and -80 dB is the floor of a Unity
        /// audio mixer, which is effectively silent.
        /// </summary>
        private static float VolumeToDecibelAttenuation(float volume) =>
            volume < 0.001f ? -80f : -10f * Mathf.Log(volume, 0.5f);

        /// <summary>
        ///   Converts a resolution string with the style "1920x1080" to an resolution object.
        /// </summary>
        /// <param name="resString">The string to convert.</param>
        /// <returns>The converted resolution.</returns>
        public static (int ResWidth, int ResHeight) ParseResolution(string resString)
        {
            // The input must be two integers separated by 'x', such as "1920x1080", which gives
            // (1920, 1080). Whitespace around each number is trimmed, and the invariant culture
            // keeps parsing independent of the player's locale. int.Parse throws on a non-numeric
            // part. Fewer than two parts makes the indexing below throw, and any parts after the
            // second are ignored.
            var v = resString.Split('x')
                .Select(s => int.Parse(s.Trim(), NumberFormatInfo.InvariantInfo)).ToArray();

            // Only the first two parsed values are used, so a string like "1920x1080x60" yields
            // (1920, 1080).
            return (v[0], v[1]);
        }

        /// <summary>Refreshes the set of selectable resolutions.</summary>
        /// <remarks>
        ///   Used to make sure the available set of resolutions is up to date towards Unity.
        /// </remarks>
        public static void RefreshResolutionSet()
        {
            // The Resolution setting has no scope until this runs, so it has to be called before
            // its options are shown. Calling it again replaces the list with whatever Unity
            // currently reports, for example after the display changes.
            Resolution.Scope = SettingScope.AvailableResolutions();
        }
    }
}
