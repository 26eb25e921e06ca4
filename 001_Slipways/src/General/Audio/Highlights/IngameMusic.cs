using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio.Multitracks;
using Slipways.General.UserConfiguration;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.General.Audio.Highlights
{
    /// <summary>
    /// Plays a multipart music on two named tracks, highlight and ambience, and remembers which
    /// music and level were playing so a restored world resumes them.
    /// </summary>
    public class IngameMusic : Model
    {
        /// <summary>
        /// Returned by TransitionToLevel with the music and level in effect before the call, so
        /// QuickfadeBackToBookmark can return to them.
        /// </summary>
        public class MusicBookmark
        {
            public string musicID;
            public int    level;
        }

        private const string Highlight = "highlight";
        private const string Ambience  = "ambience";

        /// <summary>
        /// Keyed by music ID; every ID that _playingID or a transition names must be in
        /// _musicLoaded, or the lookup throws.
        /// </summary>
        private Dictionary<string, MultipartMusic> _musics = new Dictionary<string, MultipartMusic>();
        private HVMultiTrack                       _mt;

        [Saved]
        private List<string> _musicLoaded;

        [Saved]
        private string _playingID;

        [Saved]
        public int Level { get; private set; }

        private SoundtrackVersion _soundtrack;

        public string MusicID => _playingID;

        MultipartMusic Music(string id)
        {
            return _musics[id];
        }

        MultipartMusic PlayingMusic()
        {
            return _musics[_playingID];
        }

        /// <summary>
        /// Parameterless constructor for restoring saved state; fields are filled from the [Saved]
        /// members.
        /// </summary>
        private IngameMusic()
        {
        }

        public IngameMusic(IEnumerable<string> musics, string initialTrack, int? startLevel = null)
        {
            // Only these IDs are loaded by LoadMusic, so later transitions can only target one of
            // them.
            _musicLoaded = musics.ToList();
            _playingID   = initialTrack;
            if (startLevel.HasValue)
            {
                Level = startLevel.Value;
            }
        }

        public IngameMusic(string musicID, int? startLevel = null)
            : this(new[] {musicID}, musicID, startLevel)
        {
        }

        protected override void OnInitialize()
        {
            LoadMusic();
            // The mixer group comes from the initial music only; switching to another music keeps
            // this group.
            _mt = Services.Get<ViewSystem>().SpawnHeadless<HVMultiTrack>().Setup(PlayingMusic().mixingGroup);
            Services.Get<ScriptingService>().RegisterGlobal("music", this);
        }

        protected override void OnWorldRestored()
        {
            //Kill music when entering preview mode. THe music has already been started so we need to
            //stop it and make sure nothings plays. Alternately we could not start the music until
            //the view has its "Present" function called.
            if (World.Only<IGameGovernor>().GameConfig.PreviewMode)
            {
                // After this _mt is null, and every public method returns early, so nothing plays
                // in preview mode.
                _mt.Discard(false);
                _mt = null;
            }
        }

        void LoadMusic()
        {
            _soundtrack = UserConfiguration.SettingKinds.Soundtrack.Grab(World);
            // Duplicate names in _musicLoaded make ToDictionary throw.
            _musics     = _musicLoaded.Select(musicName => (musicName, _soundtrack.Load(musicName))).ToDictionary(kv => kv.Item1, kv => kv.Item2);
        }

        public void ReloadMusic()
        {
            if (_mt == null) return;
            // Reload only when the soundtrack setting has changed; otherwise playback continues
            // untouched.
            if (_soundtrack == UserConfiguration.SettingKinds.Soundtrack.Grab(World)) return;

            LoadMusic();
            _mt.StopAll();
            // Restarts from the start of the current level rather than keeping the playback
            // position.
            StartPlaying(_playingID, Level);
        }

        /// <summary>
        /// Start playing for level-specific scripting purposes
        /// </summary>
        public void StartPlaying(string musicID = null, int? level = null)
        {
            if (_mt == null)
            {
                return;
            }

            if (musicID != null)
            {
                _playingID = musicID;
            }

            if (level.HasValue)
            {
                Level = level.Value;
            }

            _mt.StopAll();

            var music = PlayingMusic();

            // Parts are laid out as ambience at even index 2*level and its highlight at 2*level-1,
            // so level 2 uses highlight 3 and ambience 4. Level 0 has no highlight.
            var amb = music.parts[(Level * 2)];
            if (music.startsWithIntro)
            {
                // Level 0 with an intro reads index -1 and throws, so intro music needs Level of
                // at least 1.
                var hl = music.parts[(Level * 2) - 1];
                _mt.SchedulePlay(Highlight, hl.clip, _mt.Now, hl.volume, looping: false);
                // Ambience is queued to begin exactly when the one-shot highlight ends.
                _mt.SchedulePlay(Ambience, amb.clip, _mt.Now + hl.clip.length, amb.volume, looping: true);
            }
            else
            {
                _mt.SchedulePlay(Ambience, amb.clip, _mt.Now, amb.volume, true, true);

                _mt.ScheduleEffect(Ambience, _mt.Now, 5, new FadeIn(1));
            }
        }


        public MusicBookmark TransitionToLevel(int targetLevel, string musicID = null, bool immediate = false, bool playTransitionSound = true, bool looping = true)
        {
            var result = new MusicBookmark { musicID = _playingID, level = Level};

            if (_mt == null)
            {
                return result;
            }
            
            musicID = musicID ?? _playingID;

            var from = PlayingMusic();
            var to = Music(musicID);

            // Clamps the target to the highest level this music has; with 5 parts, a target of 4
            // drops to 2.
            while (targetLevel * 2 >= to.parts.Length)
            {
                targetLevel--;
            }

            // Same level of the same music: only dip and restore the volume instead of replaying.
            if (targetLevel == Level && from == to)
            {
                TransitionInPlace();
                return result;
            }

            var oldAmb         = from.parts[Level*2];
            // Index targetLevel*2-1 requires targetLevel of at least 1 here.
            var singleHighlight = to.parts[targetLevel*2-1];
            var nextAmb         = to.parts[targetLevel*2];

            //Get the bridge times for our highlight and ambience
            var bridge   = oldAmb.outTime;
            var bridgeHl = singleHighlight.outTime;

            //Start when the ambience bridge would be done, so no delay

            //If highlight transition is made instantly, we want to avoid any skips in the transition since the player
            //will get a better understanding of the music then

            var transitionStart = _mt.Now + (immediate ? 0 : bridge);
            var transitionSoundTime = _mt.Now;

            // Cancelling queued clips first keeps an earlier transition from starting on top of
            // this one.
            _mt.CancelIfQueued(Ambience);
            _mt.CancelIfQueued(Highlight);

            if (_mt.CurrentlyPlaying(Highlight) != null)
            {
                //If this step happens before, we wouldn't be sure if we would
                //currently be cancelling an ambience or a highlight
                _mt.MovePlayingTrack(Highlight, Ambience);
            }

            if (_mt.CurrentlyPlaying(Ambience) != null)
            {
                // The outgoing ambience fades over its own outTime, which is also the delay before
                // the highlight when not immediate.
                _mt.ScheduleEffect(Ambience, _mt.Now, bridge, new FadeOutAndStop());
            }

            if (playTransitionSound)
            {
                SoundCue.MusicTransition.Trigger().PlayScheduled(transitionSoundTime);
            }

            _mt.SchedulePlay(Highlight, singleHighlight.clip, transitionStart, singleHighlight.volume, looping: false);

            // The next ambience starts bridgeHl seconds before the highlight ends, so the two
            // overlap while it fades in; e.g. a 10 s clip with outTime 2 starts it 8 s after
            // transitionStart.
            var nextAmbStartsAt = transitionStart + singleHighlight.clip.length - bridgeHl;
            // The ambience is played at the highlight's volume, not its own part volume.
            _mt.SchedulePlay(Ambience, nextAmb.clip, nextAmbStartsAt, singleHighlight.volume, looping: looping);
            _mt.ScheduleEffect(Ambience, nextAmbStartsAt, bridgeHl, new FadeIn(1));

            _playingID = musicID;
            Level = targetLevel;
            
            return result;
        }

        public void QuickfadeBackToBookmark(MusicBookmark bookmark, float time)
        {
            if (_mt == null) return;
            
            // State is updated before the _mt checks below, so Level and MusicID report the
            // bookmark even while the fade is running.
            _playingID = bookmark.musicID;
            Level = bookmark.level;

            var to = Music(bookmark.musicID).parts[bookmark.level * 2];

            float fadeOutTime = 0.300f;
            float precisionDelay = 0.05f;
            // The new ambience waits until the 0.3 s fade-out plus 0.05 s margin has passed, so
            // the old one is silent first.
            double fadeIn = _mt.Now + fadeOutTime + precisionDelay;

            _mt.CancelIfQueued(Ambience);

            if (_mt.CurrentlyPlaying(Highlight) != null)
            {
                //If this step happens before, we wouldn't be sure if we would
                //currently be cancelling an ambience or a highlight
                _mt.MovePlayingTrack(Highlight, Ambience);
            }

            if (_mt.CurrentlyPlaying(Ambience) != null)
            {
                _mt.ScheduleEffect(Ambience, _mt.Now, fadeOutTime, new FadeOutAndStop());
            }

           _mt.SchedulePlay(Ambience, to.clip, fadeIn, to.volume, true, true);
           _mt.ScheduleEffect(Ambience, fadeIn, time, new FadeIn(1));
        }

        public void TransitionInPlace()
        {
            if (_mt == null) return;

            var bridge = PlayingMusic().parts[Level * 2].outTime;
            var nowish = _mt.Now;

            var track = _mt.CurrentlyPlaying(Highlight) != null ? Highlight : Ambience;
            // Dips to 20% over half the bridge, holds, then from 1.5 bridges returns to full over
            // four bridges; a 2 s bridge dips by 1 s and is back at full by 11 s.
            _mt.ScheduleEffect(track, _mt.Now,             bridge * 0.5f, new FadeTo(0.2f));
            _mt.ScheduleEffect(track, _mt.Now + bridge*1.5, bridge * 4,     new FadeTo(1.0f));
            
            SoundCue.MusicTransition.Trigger().PlayScheduled(nowish);

        }

        public void FadeOut(float duration)
        {
            if (_mt == null) return;

            if (_mt.CurrentlyPlaying(Ambience) != null)
            {
                _mt.ScheduleEffect(Ambience, _mt.Now, duration, new FadeOutAndStop());
            }
            if (_mt.CurrentlyPlaying(Highlight) != null)
            {
                _mt.ScheduleEffect(Highlight, _mt.Now, duration, new FadeOutAndStop());
            }
            // Queued clips are cancelled too so nothing starts after the fade.
            _mt.CancelIfQueued(Ambience);
            _mt.CancelIfQueued(Highlight);
        }
    }
}
