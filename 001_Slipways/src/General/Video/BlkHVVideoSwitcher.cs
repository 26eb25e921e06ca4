/*
 * Plays a list of videos on the HUD. The video player renders into a render texture, which a
 * RawImage shows through a copied material; previous and next buttons, arrow keys and a caption
 * surround it. Buttons and keys only fire block-list actions, and the switcher follows the model's
 * PlayingVideoIndex through its AfterChanged event. Each switch runs a coroutine that drives
 * _transition from its current value to 1 (slide out), loads the new video, waits until it plays,
 * then moves it from -1 to 0 (slide in). Update turns _transition and the clip position into
 * brightness and a scroll offset.
 */
using JetBrains.Annotations;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using NaughtyAttributes;
using Slipways.General.Canvases;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Rendering.Generators;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Slipways.General.Video
{
    /// <summary>
    /// View (not dumb) for Blackholing, with the video switching, images, buttons, etc.
    /// </summary>
    [UsesPrefab("Video/BlkHVVideoSwitcher")]
    public class BlkHVVideoSwitcher : HeadlessView, IUIAware, IGlobalKeyHandler
    {
        /// <summary>
        /// Spawn arguments; model supplies the video list and the index to play, and its change
        /// events drive every switch.
        /// </summary>
        public class Settings
        {
            public IVideoListModel model;
        }

        /// <summary>
        /// Runs Setup straight away, so the texture, chrome and first animation exist before the
        /// caller receives the view.
        /// </summary>
        public static BlkHVVideoSwitcher Spawn(ViewSystem views, Settings settings)
        {
            var switcher = views.SpawnHeadless<BlkHVVideoSwitcher>();
            switcher.Setup(settings);
            return switcher;
        }

        /// <summary>
        /// Seconds over which Update brightens the image after a clip starts and darkens it before
        /// the clip ends.
        /// </summary>
        public float fadeLength = 0.3f;

        public VideoPlayer videoPlayer;
        public RawImage targetImage;
        public RectTransform leftHost;
        public RectTransform rightHost;
        public RectTransform bottomHost;
        public HVBlockList blockList;

        private Settings _settings;
        private VideoList _list;
        private HVVideoCaption _caption;
        /// <summary>
        /// Slide progress: 1 is fully out, -1 is about to enter from the other side, and 0 is at
        /// rest. Update dims by its absolute value and scrolls by its signed value.
        /// </summary>
        private float _transition;
        /// <summary>
        /// Sign of the last index change. Mathf.Sign returns 1 for zero, so the initial Animate(0)
        /// counts as forward.
        /// </summary>
        private float _transitionDirection;
        private RenderTexture _rt;
        /// <summary>
        /// True until the first switch coroutine completes; it skips the slide-out and holds the
        /// scroll at zero for the first video.
        /// </summary>
        private bool _first = true;

        public VideoList.VideoEntry Playing => _list[PlayingIndex];
        public int PlayingIndex { get; private set; }

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
        }

        /// <summary>
        /// The render texture and caption must exist before Animate, which sets the caption text
        /// and starts the first video.
        /// </summary>
        private void Setup(Settings settings)
        {
            _settings = settings;
            _list = _settings.model.VideoList;
            PlayingIndex = _settings.model.PlayingVideoIndex;
            ConnectComponents();
            CreateChrome();
            Animate(0);
            _settings.model.ListenTo(Model.Events.AfterChanged, ReactToSwitch, this);
        }

        private void ConnectComponents()
        {
            // The player draws into a 1280x960 texture that starts black, so the image is black
            // until the first frame arrives.
            _rt = TextureGeneration.SolidColor(1280, 960, format: TextureFormat.ARGB32, Color.black);
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.targetTexture = _rt;

            // Works on a copy of the material so that _VideoTex and _Scroll change only this
            // image.
            var mat = new Material(targetImage.material);
            mat.name = "RT";
            mat.SetTexture("_VideoTex", _rt);
            targetImage.material = mat;
        }

        private void CreateChrome()
        {
            // Each button forwards its click to the block list as a named action and does not
            // change the index itself.
            void buttonList(RectTransform host, string icon, string action)
            {
                var button = ViewSystem.SpawnHeadless<BlkHVSquareButton>(host);
                button.SetSize(50, 90);
                button.SetImage("MainImage", G.IconResolver.Resolve(icon));
                button.OnClick(() => blockList.TriggerAction(action));
            };
            
            buttonList(leftHost, "icon_prev", "video_previous");
            buttonList(rightHost, "icon_next", "video_next");

            _caption = ViewSystem.SpawnHeadless<HVVideoCaption>(bottomHost);
        }
        
        /// <summary>
        /// Hands the render texture to the delayed collector with 300 as its argument, and returns
        /// no Pollable.
        /// </summary>
        protected override Pollable OnDiscard()
        {
            G.Collector.Collect(_rt, 300);

            return null;
        }

        /// <summary>
        /// Ignores changes that leave the index the same. It passes the signed difference, so a
        /// jump from 2 to 5 animates as a forward move of +3.
        /// </summary>
        private void ReactToSwitch()
        {
            int diff = _settings.model.PlayingVideoIndex - PlayingIndex;
            if (diff == 0) return;
            PlayingIndex = _settings.model.PlayingVideoIndex;
            Animate(diff);
        }

        /// <summary>
        /// Stopping a running switch is followed by a new one that starts from the current
        /// _transition, so the slide continues without jumping.
        /// </summary>
        private void Animate(int delta)
        {
            _transitionDirection = Mathf.Sign(delta);
            _caption.AnimateChange(_list.Caption(_list[PlayingIndex]));
            StopAllCoroutines();
            StartCoroutine(CoSwitchVideos());
        }

        [Button("Pause/Play")]
        public void TogglePlay()
        {
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Pause();
            }
            else
            {
                videoPlayer.Play();
            }
        }

        private IEnumerator CoSwitchVideos()
        {
            float switchTime = 0.125f;
            float startTime = Time.time;

            // Resumes from the current value; starting at 0.6, the lerp still takes 0.125 s to
            // reach 1.
            float startT = _transition;

            if (!_first)
            {
                // Ends once t clamps to 1, because Lerp then returns exactly 1f.
                while (_transition != 1f)
                {
                    float t = Mathf.Clamp01((Time.time - startTime) / switchTime);
                    _transition = Mathf.Lerp(startT, 1f, t);
                    yield return null;
                }
            }
            else
            {
                _transition = 1f;
            }

            ChangeVideo();
            // Waits for playback so the slide-in shows the new video. If ChangeVideo found no
            // file, the player stays stopped and the coroutine waits here until a later switch
            // replaces it.
            while (!videoPlayer.isPlaying)
            {
                yield return null;
            }
            startTime = Time.time;

            // Starts from -1 so the new video enters from the opposite side. At 0.0625 s
            // _transition is -0.5, and Update caps brightness at 0.5.
            _transition = -1f;
            while (_transition != 0f)
            {
                _transition = -1f + Mathf.Clamp01((Time.time - startTime) / switchTime);
                yield return null;
            }

            _first = false;
        }

        private void ChangeVideo()
        {
            // A missing file is logged and leaves a dark grey frame in place of the video.
            string path = _list.VideoPath(_list[PlayingIndex]);
            if (File.Exists(path))
            {
                videoPlayer.url = _list.VideoPath(_list[PlayingIndex]);
                videoPlayer.Play();
            }
            else
            {
                Debug.LogWarning($"Video file missing: " + path);
                videoPlayer.Stop();
                TextureGeneration.ClearToColor(_rt, new Color(0.2f, 0.2f, 0.2f, 1f));
            }
        }

        private void Update()
        {
            float time = (float)videoPlayer.time;
            float length = (float)videoPlayer.length;
            // Each term climbs from 0 to 1 over fadeLength seconds, one after the start and one
            // before the end. With 0.3 s, at 0.15 s into the clip the brightness is 0.5.
            float fadeIn = Mathf.InverseLerp(0, fadeLength, time);
            float fadeOut = Mathf.InverseLerp(0, fadeLength, length - time);
            float fade = Mathf.Min(fadeIn, fadeOut);
            fade = Mathf.Min(fade, 1f - Mathf.Abs(_transition));
            targetImage.color = new Color(fade, fade, fade, 1f);

            // Offset of up to half the texture width, signed by both the transition and the
            // direction. Leaving forward at 1 gives +0.5, and entering at -1 gives -0.5.
            var scroll = new Vector2(0.5f, 0f) * _transition * _transitionDirection;
            if (_first) scroll = Vector2.zero; // no motion for the first video
            targetImage.material.SetVector("_Scroll", scroll);
        }

        /// <summary>
        /// Arrow keys fire the same block-list actions as the buttons; every other event is
        /// returned as Ignored.
        /// </summary>
        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEKeyDown keyDown)
            {
                if (keyDown.Key == KeyCode.RightArrow)
                {
                    blockList.TriggerAction("video_next");
                    return UIResult.Handled;
                }
                if (keyDown.Key == KeyCode.LeftArrow)
                {
                    blockList.TriggerAction("video_previous");
                    return UIResult.Handled;
                }
            }
            return UIResult.Ignored;
        }
    }
}
