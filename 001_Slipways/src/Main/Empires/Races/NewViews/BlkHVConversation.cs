/*
 * Shows one race portrait per speaker and animates them as the speaker changes. On spawn each
 * portrait is placed left or right of centre by its index, then slides up and fades in. Speak
 * moves the speaking race's portrait to a fixed focus spot and fades the others out. It also swaps
 * the speech balloon to that portrait's anchor and starts an utterance. Tagged tweens use the
 * Speaker object as their id, so each new state kills the tagged tweens of the last one.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.UI.BlockLists;
using UnityEngine;
using Slipways.Main.Empires.Races.Views;
using Slipways.General.Audio;
using Slipways.General.Modding.API;
using TMPro;

namespace Slipways.Main.Empires.Races.NewViews
{
    [UsesPrefab("Aliens/BlkHVConversation")]
    public class BlkHVConversation : HeadlessView, IFindableComponent
    {
        public const string Reference = "conversation";
        
        #region Settings and setup

        /// <summary>
        /// index is the race's position in speakersPresent and sets both placement and show delay.
        /// </summary>
        public class Speaker
        {
            public int index;
            public Race race;
            public SWRacePortraitPrefab portrait;
        }

        public RectTransform mainContainer;
        
        private BConversation CurrentSettings { get; set; }
        private List<Speaker> Speakers { get; set; }

        private HVSpeechBalloon Balloon { get; set; }
        private HVUtterance Utterance { get; set; }

        /// <summary>
        /// InitializeSpeakerView adds this to the portrait image and the Idle animation takes it
        /// off again, so each image slides up 280 units.
        /// </summary>
        private static readonly Vector2 HideOffset = Vector2.down * 280f;

        public object ReferenceId => Reference;

        public static BlkHVConversation Spawn(ViewSystem views, BConversation settings)
        {
            var conv = views.SpawnHeadless<BlkHVConversation>();
            conv.Setup(settings);
            return conv;
        }

        private void Setup(BConversation settings)
        {
            CurrentSettings = settings;
            // The indexed Select overload passes each race's position, so the third race gets
            // index 2.
            Speakers = settings.speakersPresent.Select(CreateSpeaker).ToList();
            
            InitializeViews();
        }

        private Speaker CreateSpeaker(Race race, int index)
        {
            // The portrait is placed under mainContainer at the zero anchor; its real spot is set
            // in InitializeSpeakerView.
            var go = Instantiate(race.Assets.portraitPrefab, mainContainer);

            var rt = go.GetComponent<RectTransform>();
            rt.anchoredPosition = Vector2.zero;

            return new Speaker
            {
                index = index,
                race = race,
                portrait = go.GetComponent<SWRacePortraitPrefab>()
            };
        }
        
        #endregion

        #region Conducting

        private class ConversationState{}
        private class Idle : ConversationState{}
        private class Speaking : ConversationState
        {
            public Speaker speaker;
            public string phrase;
        }

        protected override Pollable OnDiscard()
        {
            Utterance?.Silence();
            return null;
        }

        public void Speak(Race race, string text)
        {
            // First throws if the race is not among the speakers.
            var s = new Speaking {speaker = Speakers.First(sp => sp.race == race), phrase = text};
            foreach (var speaker in Speakers)
            {
                AnimateToState(speaker, s);
            }

            // The old balloon fades out and discards itself, and a new one spawns at the speaker's
            // anchor.
            Balloon?.Hide();
            Balloon = HVSpeechBalloon.Spawn(this, s.speaker.portrait.speechBalloonAnchor);
            Balloon.Show(race, text);

            Utterance = HVUtterance.Spawn(ViewSystem, race, text);
        }

        private void InitializeViews()
        {
            foreach (var speaker in Speakers)
            {
                InitializeSpeakerView(speaker);
                AnimateToState(speaker, new Idle());
            }
            // With an empty speaker list, Speakers.First here throws.
            EnsureSilthidBackrubs();
        }

        private void InitializeSpeakerView(Speaker speaker)
        {
            speaker.portrait.RT.anchoredPosition = IdlePosition(speaker);
            speaker.portrait.ImageTransform.anchoredPosition += HideOffset;
            speaker.portrait.RT.SetSiblingIndex(0); // All are silthid backrubs by default.
            
            // Portraits start shadowed at 3 and fully transparent; the Idle animation brings the
            // shadow to 0 and the alpha to 1.
            speaker.portrait.SetShadow(3f);
            speaker.portrait.SetAlpha(.0f);
        }
        
        private void EnsureSilthidBackrubs()
        {
            var primary = Speakers.First();
            // Each speaker was already moved to sibling 0 in turn, which left the last one first.
            // This puts the primary speaker back at index 0, drawn behind the rest, when its race
            // ID is "silthid".
            if (primary.race.ID == "silthid")
            {
                primary.portrait.RT.SetSiblingIndex(0);
            }
        }
        
        private void AnimateToState(Speaker speaker, ConversationState state)
        {
            var anim = speaker.portrait;
            var rt = speaker.portrait.RT;
            
            // Passing false kills this speaker's tagged tweens without jumping them to their end
            // values.
            DOTween.Kill(speaker, false);
            switch (state)
            {
                case Idle _:
                    // Example: index 0 waits .15s, indices 1 and 2 wait .19s, and 3 and 4 wait
                    // .23s, so each left/right pair appears together.
                    var showDelay = Mathf.Floor((speaker.index + 1) / 2f) * .04f + .15f;
                    var showDur = .4f;
                    
                    var imageTransform = speaker.portrait.ImageTransform;
                    imageTransform.DoAnchoredMove(imageTransform.anchoredPosition - HideOffset, showDur).SetEase(Tweening.OutOvershoot(.1f)).SetDelay(showDelay);
                    anim.DoAlpha(1f, showDur).SetId(speaker).SetDelay(showDelay);
                    
                    // The shadow starts clearing .05s after the slide and fade begin.
                    anim.DoShadow(0f, showDur).SetId(speaker).SetDelay(showDelay + .05f);
                    break;
                
                case Speaking s:
                    // The speaker moves to the focus spot at full alpha with no shadow; the others
                    // go back to their idle spots and fade out.
                    if (s.speaker == speaker)
                    {
                        var focusDur = .2f;
                        rt.DoAnchoredMove(FocusPosition(speaker), focusDur).SetId(speaker).SetEase(Ease.OutCubic);
                        anim.DoAlpha(1f, focusDur).SetId(speaker).SetEase(Ease.OutCubic);
                        
                        anim.DoShadow(0f, focusDur).SetId(speaker);
                    }
                    else
                    {
                        var unfocusDur = .2f;
                        rt.DoAnchoredMove(IdlePosition(speaker), unfocusDur).SetId(speaker).SetEase(Ease.OutCubic);
                        anim.DoAlpha(0f, unfocusDur).SetId(speaker).SetEase(Ease.OutCubic);
                    }
                    break;
            }
        }

        private Vector2 FocusPosition(Speaker speaker)
        {
            // The same spot for every speaker, 177 units left of centre.
            return Vector2.left * 177;
        }

        private Vector2 IdlePosition(Speaker speaker)
        {
            var ind = speaker.index;
            // Example: index 0 sits at the centre, 1 at 120 right, 2 at 120 left, 3 at 240 right
            // and 4 at 240 left.
            var mag = Mathf.Floor((ind + 1) / 2f) * 120;
            var truepos = ind % 2 == 0 ? Vector2.left : Vector2.right;
            return mag * truepos;
        }
        
        #endregion
    }
}
