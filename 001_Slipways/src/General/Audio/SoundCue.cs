/*
 * Named sound cues used across the game, each tagged with a group name and an optional flag to
 * persist between scenes. Fixed cues are static fields. Hardwired and Custom build cues at run
 * time that carry their own SoundEffectData. Play and Trigger wrap a cue in a SoundRequest, which
 * is the object that goes to G.Audio. Cues sort by group and then by name, both compared
 * ordinally.
 */
using Meve.Collections;
using Meve.Enums;
using Meve.Extensions;
using Meve.Worlds;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.General.Audio
{
    /// <summary>
    /// Cues are compared by group and name through IComparable, in both the generic and the object
    /// form.
    /// </summary>
    public class SoundCue : RichEnum, IComparable<SoundCue>, IComparable
    {
        public static readonly SoundCue MusicTransition = new SoundCue(nameof(MusicTransition), GrpMusic);
        /// <summary>
        /// The only cue here created with persistsBetweenScenes set to true.
        /// </summary>
        public static readonly SoundCue TransitionKick = new SoundCue(nameof(TransitionKick), GrpMusic, persistsBetweenScenes: true);

        public static readonly SoundCue TabOpened = new SoundCue(nameof(TabOpened), GrpUI);
        public static readonly SoundCue TabClosed = new SoundCue(nameof(TabClosed), GrpUI);
        public static readonly SoundCue PopupOpened = new SoundCue(nameof(PopupOpened), GrpUI);
        public static readonly SoundCue PopupClosed = new SoundCue(nameof(PopupClosed), GrpUI);
        public static readonly SoundCue YearEnd = new SoundCue(nameof(YearEnd), GrpUI);
        public static readonly SoundCue ButtonHover = new SoundCue(nameof(ButtonHover), GrpUI);
        public static readonly SoundCue ButtonClick = new SoundCue(nameof(ButtonClick), GrpUI);
        public static readonly SoundCue ButtonEnergyHover = new SoundCue(nameof(ButtonEnergyHover), GrpUI);
        public static readonly SoundCue ButtonEnergyClick = new SoundCue(nameof(ButtonEnergyClick), GrpUI);
        public static readonly SoundCue Nope = new SoundCue(nameof(Nope), GrpUI);
        public static readonly SoundCue TextTyping = new SoundCue(nameof(TextTyping), GrpUI);
        public static readonly SoundCue ScenarioHover = new SoundCue(nameof(ScenarioHover), GrpUI);
        public static readonly SoundCue ScenarioSelect = new SoundCue(nameof(ScenarioSelect), GrpUI);
        public static readonly SoundCue NavigationJump = new SoundCue(nameof(NavigationJump), GrpUI);
        public static readonly SoundCue UndoPerformed = new SoundCue(nameof(UndoPerformed), GrpUI);
        public static readonly SoundCue TextEdit = new SoundCue(nameof(TextEdit), GrpUI);
        public static readonly SoundCue MessagePopup = new SoundCue(nameof(MessagePopup), GrpUI);
        public static readonly SoundCue AchievementPopup = new SoundCue(nameof(AchievementPopup), GrpUI);

        public static readonly SoundCue SlipwayDragging = new SoundCue(nameof(SlipwayDragging), GrpConnections);
        public static readonly SoundCue SlipwayBuilt = new SoundCue(nameof(SlipwayBuilt), GrpConnections);
        public static readonly SoundCue ShiplaneBuilt = new SoundCue(nameof(ShiplaneBuilt), GrpConnections);
        public static readonly SoundCue ManualRouteSelected = new SoundCue(nameof(ManualRouteSelected), GrpConnections);

        public static readonly SoundCue StructureDragging = new SoundCue(nameof(StructureDragging), GrpStructures);
        public static readonly SoundCue StructureBuilt = new SoundCue(nameof(StructureBuilt), GrpStructures);
        public static readonly SoundCue StructurePowerUp = new SoundCue(nameof(StructurePowerUp), GrpStructures);
        public static readonly SoundCue RuinsRebuilt = new SoundCue(nameof(RuinsRebuilt), GrpStructures);

        public static readonly SoundCue ProbeDragging = new SoundCue(nameof(ProbeDragging), GrpProbes);
        public static readonly SoundCue ProbeLaunched = new SoundCue(nameof(ProbeLaunched), GrpProbes);
        public static readonly SoundCue ProbeScan = new SoundCue(nameof(ProbeScan), GrpProbes);
        public static readonly SoundCue ProbeEcho = new SoundCue(nameof(ProbeEcho), GrpProbes);

        public static readonly SoundCue PlanetColonized = new SoundCue(nameof(PlanetColonized), GrpPlanets);
        public static readonly SoundCue ProjectBuilt = new SoundCue(nameof(ProjectBuilt), GrpPlanets);

        public static readonly SoundCue ActionExploit = new SoundCue(nameof(ActionExploit), GrpActions);
        public static readonly SoundCue ActionHarvest = new SoundCue(nameof(ActionHarvest), GrpActions);
        public static readonly SoundCue ActionTranspose = new SoundCue(nameof(ActionTranspose), GrpActions);
        public static readonly SoundCue ActionLensifyPlanet = new SoundCue(nameof(ActionLensifyPlanet), GrpActions);
        public static readonly SoundCue ActionLensifyAsteroid = new SoundCue(nameof(ActionLensifyAsteroid), GrpActions);
        public static readonly SoundCue ActionTerraform = new SoundCue(nameof(ActionTerraform), GrpActions);
        public static readonly SoundCue ActionCollapse = new SoundCue(nameof(ActionCollapse), GrpActions);

        public static readonly SoundCue CloseupEnter = new SoundCue(nameof(CloseupEnter), GrpCloseup);
        public static readonly SoundCue CloseupLeave = new SoundCue(nameof(CloseupLeave), GrpCloseup);

        public static readonly SoundCue AmbienceOcean = new SoundCue(nameof(AmbienceOcean), GrpAmbience);
        public static readonly SoundCue AmbienceEarthlike = new SoundCue(nameof(AmbienceEarthlike), GrpAmbience);
        public static readonly SoundCue AmbienceBarren = new SoundCue(nameof(AmbienceBarren), GrpAmbience);
        public static readonly SoundCue ShipEngines = new SoundCue(nameof(ShipEngines), GrpCloseup);
        public static readonly SoundCue SlipgateArrival = new SoundCue(nameof(SlipgateArrival), GrpCloseup);
        public static readonly SoundCue SlipgateDeparture = new SoundCue(nameof(SlipgateDeparture), GrpCloseup);
        public static readonly SoundCue SlipgateBG = new SoundCue(nameof(SlipgateBG), GrpCloseup);

        public static readonly SoundCue EndgameStar = new SoundCue(nameof(EndgameStar), GrpEndgame);
        public static readonly SoundCue EndgameScoreTick = new SoundCue(nameof(EndgameScoreTick), GrpEndgame);

        public static readonly SoundCue PICO8Startup = new SoundCue(nameof(PICO8Startup), GrpEasterEggs);

        public static readonly SoundCue HyperdriveOn = new SoundCue(nameof(HyperdriveOn), GrpCloseup);
        public static readonly SoundCue HyperdriveOff = new SoundCue(nameof(HyperdriveOff), GrpCloseup);
        public static readonly SoundCue StructureImportantActivation = new SoundCue(nameof(StructureImportantActivation), GrpStructures);

        public static readonly SoundCue RiftAmbience = new SoundCue(nameof(RiftAmbience), GrpCampaign);
        public static readonly SoundCue RiftGrow = new SoundCue(nameof(RiftGrow), GrpCampaign);
        public static readonly SoundCue RiftSwallow = new SoundCue(nameof(RiftSwallow), GrpCampaign);
        public static readonly SoundCue SealPresence = new SoundCue(nameof(SealPresence), GrpCampaign);
        public static readonly SoundCue SealDanger = new SoundCue(nameof(SealDanger), GrpCampaign);
        public static readonly SoundCue SealBreak = new SoundCue(nameof(SealBreak), GrpCampaign);
        public static readonly SoundCue FargateIgnition = new SoundCue(nameof(FargateIgnition), GrpCampaign);
        public static readonly SoundCue FargatePresence = new SoundCue(nameof(FargatePresence), GrpCampaign);

        /// <summary>
        /// Group labels are constants, so the cue fields above can use them even though they are
        /// declared later.
        /// </summary>
        public const string GrpUI = "UI";
        public const string GrpConnections = "Connections";
        public const string GrpProbes = "Probes";
        public const string GrpStructures = "Structures";
        public const string GrpPlanets = "Planets";
        public const string GrpActions = "Actions";
        public const string GrpTech = "Tech";
        public const string GrpAmbience = "Ambience";
        public const string GrpCloseup = "Close-up View";
        public const string GrpMusic = "Music";
        public const string GrpEndgame = "Endgame";
        public const string GrpCampaign = "Campaign";
        public const string GrpEasterEggs = "Easter Eggs";

        /// <summary>
        /// Hides the base Name and returns EnumName.
        /// </summary>
        public new string Name { get => EnumName; }
        public string SoundGroup { get; }
        /// <summary>
        /// Null for the named cues above, and set for cues built by Hardwired or Custom.
        /// </summary>
        public SoundEffectData? HardwiredSound { get; }
        public bool PersistsBetweenScenes { get; private set; }

        /// <summary>
        /// Protected, so cues outside this class come only from the static fields or from the two
        /// factory methods.
        /// </summary>
        protected SoundCue(string enumName, string soundGroup, SoundEffectData? hardwired = null, bool persistsBetweenScenes = false)
            : base(enumName)
        {
            SoundGroup = soundGroup;
            HardwiredSound = hardwired;
            PersistsBetweenScenes = persistsBetweenScenes;
        }

        /// <summary>
        /// Each call builds a new cue whose name ends in a random number from Range(0f, 1f), in the
        /// group "Hardwired". SchedulePlay calls this once per track.
        /// </summary>
        public static SoundCue Hardwired(SoundEffectData hardwired)
        {
            return new SoundCue("Hardwired:" + UnityEngine.Random.Range(0f, 1f), "Hardwired", hardwired);
        }

        /// <summary>
        /// Looks the name up in s_custom, whose factory is MakeCustom.
        /// </summary>
        public static SoundCue Custom(string soundName)
        {
            return s_custom[soundName];
        }

        /// <summary>
        /// A DefaultDict constructed with MakeCustom as its factory.
        /// </summary>
        private static DefaultDict<string, SoundCue> s_custom = new DefaultDict<string, SoundCue>(MakeCustom);
        /// <summary>
        /// Loads the clip by soundName and throws KeyNotFoundException if none is found. The cue
        /// plays on the default SFX group at volume 1, with soundName as its trigger name.
        /// </summary>
        private static SoundCue MakeCustom(string soundName)
        {
            var maybeSoundName = "sound_" + soundName;
            var clip = G.Assets.GetSound(soundName);
            if (clip == null) throw new KeyNotFoundException($"No sound file called '{maybeSoundName}' could be found in any of the asset bundles.");

            return new SoundCue("Custom:" + soundName, "Hardwired", hardwired: new SoundEffectData
            {
                clip = clip,
                mixingGroup = G.Audio.defaultSfxGroup,
                triggerName = soundName,
                volume = 1f
            });
        }

        /// <summary>
        /// Plays with the request defaults, and returns null when G.Audio is null.
        /// </summary>
        public PlayingSound Play()
        {
            return SoundRequest.For(this).Play();
        }

        /// <summary>
        /// Returns the request unplayed so options can be chained before Play.
        /// </summary>
        public SoundRequest Trigger()
        {
            return SoundRequest.For(this);
        }

        public int CompareTo(SoundCue other)
        {
            // A null other sorts before this cue.
            if (ReferenceEquals(this, other)) return 0;
            if (other == null) return 1;

            // Example: a cue in "Music" sorts before one in "UI", because 'M' (77) is less than
            // 'U' (85). "Campaign" sorts before "Close-up View" because 'a' comes before 'l'.
            var firstResult = string.Compare(SoundGroup, other.SoundGroup, StringComparison.Ordinal);
            if (firstResult != 0) return firstResult;

            return string.Compare(EnumName, other.EnumName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Null sorts first and the same object returns 0. Any type other than SoundCue throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (ReferenceEquals(this, obj)) return 0;
            if (!(obj is SoundCue)) throw new ArgumentException("Object must be of type SoundCue");

            return CompareTo((SoundCue)obj);
        }
    }
}
