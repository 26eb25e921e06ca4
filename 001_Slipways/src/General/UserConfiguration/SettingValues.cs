namespace Slipways.General.UserConfiguration
{
    using System.Linq;
    using Meve.Enums;
    using Meve.Worlds;
    using Meve.Worlds.Services;
    using Slipways.General.Audio.Highlights;
    using Slipways.General.Canvases;
    using Slipways.Rendering.DetailLevels;
    using UnityEngine;

    /// <summary>
    ///   All <see cref="RichEnum"/>s that are used for settings are defined in this file.
    /// </summary>
    public class FSMode : RichEnum
    {
        /// <summary>Window.</summary>
        public static readonly FSMode Windowed = new(nameof(Windowed), FullScreenMode.Windowed);

        /// <summary>Fullscreen.</summary>
        public static readonly FSMode Fullscreen = new(nameof(Fullscreen), FullScreenMode.ExclusiveFullScreen);

        /// <summary>Borderless.</summary>
        public static readonly FSMode Borderless = new(nameof(Borderless), FullScreenMode.FullScreenWindow);

        /// <summary>
        /// Each mode wraps one Unity FullScreenMode, so the two implicit conversions round-trip for
        /// the three declared modes. Unity's MaximizedWindow has no counterpart here.
        /// </summary>
        private FSMode(string enumName, FullScreenMode unityMode)
            : base(enumName) => UnityMode = unityMode;

        /// <summary>Gets underlying Unity enum.</summary>
        public FullScreenMode UnityMode { get; }

        /// <summary>Converts a <see cref="FSMode"/> to its Unity variant.</summary>
        /// <param name="fsm">The mode.</param>
        /// <returns>The Unity mode.</returns>
        public static implicit operator FullScreenMode(FSMode fsm) => fsm.UnityMode;

        /// <summary>Converts a Unity variant to a <see cref="FSMode"/>.</summary>
        /// <param name="unityMode">The Unity mode.</param>
        /// <returns>The <see cref="FSMode"/>.</returns>
        public static implicit operator FSMode(FullScreenMode unityMode) =>
            AllValuesOfType<FSMode>().FirstOrDefault(fsm => fsm.UnityMode == unityMode) ?? Windowed;
    }

    /// <summary>Represents the possible settings of the tutorial display setting.</summary>
    public class TutorialMode : RichEnum
    {
        /// <summary>Show tutorials; the default setting.</summary>
        public static readonly TutorialMode Show = new(nameof(Show));

        /// <summary>Skip tutorials.</summary>
        public static readonly TutorialMode Skip = new(nameof(Skip));

        /// <summary>
        /// The private constructor keeps the value set fixed at Show and Skip.
        /// </summary>
        private TutorialMode(string enumName)
            : base(enumName)
        {
        }
    }

    /// <summary>Settings regarding the post processing level of the game.</summary>
    public class PostprocessingLevel : GraphicsDetailEnum
    {
        /// <summary>Low post processing level.</summary>
        public static readonly PostprocessingLevel Low = new(nameof(Low), 0);

        /// <summary>Medium post processing level.</summary>
        public static readonly PostprocessingLevel Medium = new(nameof(Medium), 1);

        /// <summary>High post processing level.</summary>
        public static readonly PostprocessingLevel High = new(nameof(High), 2);

        /// <summary>Initializes a new instance of the <see cref="PostprocessingLevel"/> class.</summary>
        /// <param name="enumName">The enum name.</param>
        /// <param name="numericLevel">The numeric level.</param>
        public PostprocessingLevel(string enumName, int numericLevel)
            : base(enumName, numericLevel)
        {
        }

        /// <inheritdoc />
        public override string LocalizedRoot() => "setting_value.postprocess_";

        /// <inheritdoc />
        public override void Apply(GraphicsDetailService srv) => srv.SetPostprocessingLevel(NumericLevel);
    }

    /// <summary>The anti aliasing level of the game.</summary>
    public class AntialiasingLevel : GraphicsDetailEnum
    {
        /// <summary>No AA.</summary>
        public static readonly AntialiasingLevel Off = new(nameof(Off), 0);

        /// <summary>Normal antialiasing.</summary>
        public static readonly AntialiasingLevel Normal = new(nameof(Normal), 1);

        /// <summary>Maximum antialiasing.</summary>
        public static readonly AntialiasingLevel Ultra = new(nameof(Ultra), 2);

        /// <summary>Initializes a new instance of the <see cref="AntialiasingLevel"/> class.</summary>
        /// <param name="enumName">The enum name.</param>
        /// <param name="numericLevel">The numeric level.</param>
        public AntialiasingLevel(string enumName, int numericLevel)
            : base(enumName, numericLevel)
        {
        }

        /// <inheritdoc />
        public override string LocalizedRoot() => "setting_value.antialias_";

        /// <inheritdoc />
        public override void Apply(GraphicsDetailService srv) => srv.SetAntialiasingLevel(NumericLevel);
    }

    /// <summary>The setting level for the detailed background.</summary>
    public class BackgroundLevel : GraphicsDetailEnum
    {
        /// <summary>Background low level.</summary>
        public static readonly BackgroundLevel Low = new(nameof(Low), 0);

        /// <summary>Background medium level.</summary>
        public static readonly BackgroundLevel Medium = new(nameof(Medium), 1);

        /// <summary>Background high level.</summary>
        public static readonly BackgroundLevel High = new(nameof(High), 2);

        /// <summary>Initializes a new instance of the <see cref="BackgroundLevel"/> class.</summary>
        /// <param name="enumName">The enum name.</param>
        /// <param name="numericLevel">The numeric level.</param>
        public BackgroundLevel(string enumName, int numericLevel)
            : base(enumName, numericLevel)
        {
        }

        /// <inheritdoc />
        public override string LocalizedRoot() => "setting_value.bg_";

        /// <inheritdoc />
        public override void Apply(GraphicsDetailService srv) => srv.SetBackgroundLevel(NumericLevel);
    }

    /// <summary>Controls</summary>
    public class DragBinding : RichEnum
    {
        /// <summary>Mouse action setting.</summary>
        public static readonly DragBinding LaunchProbe = new(nameof(LaunchProbe));

        /// <summary>Mouse action setting.</summary>
        public static readonly DragBinding ScrollMap = new(nameof(ScrollMap));

        /// <summary>Mouse action setting.</summary>
        public static readonly DragBinding DoNothing = new(nameof(DoNothing));

        /// <summary>Initializes a new instance of the <see cref="DragBinding"/> class.</summary>
        /// <param name="enumName">The enum name.</param>
        protected DragBinding(string enumName)
            : base(enumName)
        {
        }
    }

    /// <summary>Available versions of the soundtrack.</summary>
    public class SoundtrackVersion : RichEnum
    {
        /// <summary>Original version of the soundtrack (default).</summary>
        public static readonly SoundtrackVersion SoundtrackOriginal = new(nameof(SoundtrackOriginal), "");

        /// <summary>Remastered version of the soundtrack.</summary>
        public static readonly SoundtrackVersion SoundtrackRemastered = new(nameof(SoundtrackRemastered), "Remastered");

        /// <summary>Initializes a new instance of the <see cref="SoundtrackVersion"/> class.</summary>
        /// <param name="enumName">Name of the enum.</param>
        /// <param name="suffix">Suffix.</param>
        protected SoundtrackVersion(string enumName, string suffix)
            : base(enumName) => Suffix = suffix;

        /// <summary>Gets the suffix of the soundtrack version.</summary>
        public string Suffix { get; }

        /// <summary>Loads the <paramref name="musicName"/> with the current version.</summary>
        /// <param name="musicName">Name of the music.</param>
        /// <returns><see cref="MultipartMusic"/>.</returns>
        public MultipartMusic Load(string musicName) =>
            Resources.Load<GameObject>("Audio/" + musicName + Suffix).GetComponent<MultipartMusic>();
    }
}
