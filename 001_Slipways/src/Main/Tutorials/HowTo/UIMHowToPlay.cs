/*
 * Drives the how-to-play video screen. It loads a video list prefab, groups consecutive videos
 * under their headers into accordion sections, and keeps a clamped index of the playing video.
 * Next, Previous, accordion clicks and startup all go through ChangeTo, which relabels the
 * sections and then signals a change. The accordion reads the sections and the selected section
 * back through the explicit interface members.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.UI.Accordions;
using Slipways.General.Video;
using Slipways.Main.States;
using UnityEngine;
using States = Slipways.Main.States;

namespace Slipways.Main.Tutorials.HowTo
{
    [Transient]
    [SpawnsView(typeof(VHowToPlay), true, null)]
    public class UIMHowToPlay : Model, States.IStateSource, IAccordionModel, IVideoListModel
    {
        public VideoList VideoList { get; private set; }
        public int PlayingVideoIndex { get; private set; }

        protected override void OnInitialize()
        {
            VideoList = Resources.Load<GameObject>("Video/VideosHowToPlay").GetComponent<VideoList>();
            // The accordion must be built before ChangeTo(0), because UpdateSections walks
            // _mainSections.
            BuildAccordion();

            ChangeTo(0);
        }

        public void ChangeTo(int videoIndex)
        {
            PlayingVideoIndex = videoIndex;
            // Clamping keeps the index in range, so Next on the last video or Previous on the
            // first re-selects that video. With 5 videos, 7 becomes 4 and -1 becomes 0.
            PlayingVideoIndex = Mathf.Clamp(PlayingVideoIndex, 0, VideoList.Count - 1);
            // Labels are rewritten before TriggerChange, so the change is signalled with the
            // counters already current.
            UpdateSections();
            TriggerChange();
        }
        
        public void Next()
        {
            ChangeTo(PlayingVideoIndex + 1);
        }

        public void Previous()
        {
            ChangeTo(PlayingVideoIndex - 1);
        }

        private class Section : AccordionSection
        {
            public int VideoIndex { get; set; } = -1;
        }

        Section[] _mainSections;
        private void BuildAccordion()
        {
            // Parse the list that we have.
            // Edit the sections to be anchored where the items we know of are.
            string oldHeader = null;
            var sections = new System.Collections.Generic.List<Section>();
            int i = 0;
            foreach (var item in VideoList.videos)
            {
                var header = VideoList.Header(item);
                // A section opens at each video whose non-null header differs from the last
                // non-null header seen. A null header neither opens a section nor resets the
                // comparison, so headers A, null, A, B give sections A at 0 and B at 3.
                if (header != null && header != oldHeader)
                {
                    sections.Add(new Section
                    {
                        Label = header,
                        VideoIndex = i
                    });
                    oldHeader = header;
                }
                i++;
            }
            _mainSections = sections.ToArray();
        }

        // Accordion is given these back
        IEnumerable<AccordionSection> IAccordionModel.Sections => _mainSections;
        /// <summary>
        /// The selected section is the last one whose first video is at or before the playing
        /// video.
        /// </summary>
        AccordionSection IAccordionModel.Selected => _mainSections.Last(s => s.VideoIndex <= PlayingVideoIndex);

        // Accordion tells us to do these things
        void IAccordionModel.ChangeSelection(AccordionSection section) => ChangeTo(((Section)section).VideoIndex);

        // Don't forget to update to reflect the new playing state:
        IEnumerable<AccordionSection> _sections;
        AccordionSection _selected;
        void UpdateSections()
        {
            var currentSelected = _mainSections.Last(s => s.VideoIndex <= PlayingVideoIndex);
            foreach (var section in _mainSections)
            {
                if (section != currentSelected)
                {
                    // Every other section gets back its plain header, which drops the counter it
                    // carried while it was selected.
                    section.Label = VideoList.Header(VideoList[section.VideoIndex]);
                    continue;
                }

                int start = section.VideoIndex;
                int end;
                int indexOf = _mainSections.IndexOf(section);
                // A section runs up to the next section's first video, or to the end of the list
                // for the last section.
                if (indexOf < _mainSections.Length - 1)
                    end = _mainSections[indexOf + 1].VideoIndex;
                else
                    end = VideoList.Count;

                int advanced = PlayingVideoIndex - section.VideoIndex;
                int total = end - start;

                // With sections at 0 and 3, 5 videos and video 4 playing, advanced is 1 and total
                // is 2, so the suffix reads (2/2).
                section.Label = VideoList.Header(VideoList[section.VideoIndex])
                                + " <alpha=#cc><font=\"TitilliumWeb-Regular SDF\" material=\"TitilliumWeb-Regular Normal\">"
                                + $"({advanced + 1}/{total})";
            }
        }

        // Overrides GameState while this model is alive
        public GameStateOverrides DesiredGameState()
        {
            return GameStateOverrides.Make(10)
                .DisableAllActions()
                .SuppressTooltips()
                .BlockSaving()
                ;
        }
    }
}
