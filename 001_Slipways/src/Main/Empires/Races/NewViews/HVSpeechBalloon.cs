/*
 * A speech balloon view that pops in at an anchor, plus a coroutine that types text in. Show tints
 * the text with the race colour at zero alpha, scales the balloon open, and starts TypeTextIn.
 * TypeTextIn finds characters whose vertex alpha is zero. Each frame it moves a front forward,
 * fades those characters from clear through white to their own colour, and bobs them up and back.
 * Hide fades the balloon out and then discards it, and the owner's discard event also discards it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.General.Animations;
using Slipways.General.Audio;
using TMPro;
using Meve.Extensions;
using System;

namespace Slipways.Main.Empires.Races.NewViews
{
    [UsesPrefab("Aliens/HVSpeechBalloon")]
    public class HVSpeechBalloon : HeadlessView
    {
        public CanvasGroup group;
        public RectTransform balloon;
        public TMP_Text speechText;

        public static HVSpeechBalloon Spawn(View owner, RectTransform anchor)
        {
            var balloon = owner.ViewSystem.SpawnHeadless<HVSpeechBalloon>(anchor);
            // Registers a handler on the owner for AfterViewDiscarded that discards the balloon.
            owner.ListenTo(Events.AfterViewDiscarded, () => balloon.Discard(), balloon);
            return balloon;
        }

        public void Show(Race race, string text)
        {
            // Templates are expanded with a null context before colouring.
            text = Templating.ProcessString(text, null);
            // Zero alpha makes the text start invisible, and TypeTextIn relies on that zero alpha
            // to pick which characters to animate.
            text = text.WithColor(race.Assets.textColor.TintWhite(.2f).WithAlpha(0f));
            speechText.text = text;
            
            group.alpha = 0f;
            // A y-scale of 0 makes the balloon open vertically, with a slight overshoot.
            balloon.localScale = new Vector3(1f, 0f, 1f);
            group.DoAlpha(1f, .15f);
            balloon.DOScale(Vector3.one, .25f).SetEase(Tweening.OutOvershoot(.1f));
            // Types at 120 characters per second with a glow range of 20; no sound plays, since
            // soundSpacing is left null.
            StartCoroutine(TextAnimation.TypeTextIn(speechText, 120f, 20));
        }

        public void Hide()
        {
            group.DoAlpha(0f, .15f).OnComplete(() => Discard());
        }
    }
    
    
    public static class TextAnimation
    {
        public static IEnumerator TypeTextIn(TMP_Text textBox, float textSpeed, int glowRange = 20, float? soundSpacing = null)
        {
            // Forcing a mesh update and waiting a frame gives textInfo fresh character and vertex
            // data.
            textBox.ForceMeshUpdate();
            yield return new WaitForEndOfFrame();
            var info = textBox.textInfo;
            
            var affected = new List<int>();
            var textColors = new List<Color>();
            var glowMul = 1f / glowRange;
            
            for (int i = 0; i < info.characterCount; i++)
            {
                var matInd = info.characterInfo[i].materialReferenceIndex;
                var vertInd = info.characterInfo[i].vertexIndex;
                var colors = info.meshInfo[matInd].colors32;

                // Only characters whose first vertex alpha is zero are animated; their colour is
                // stored at full alpha as the final colour.
                if (colors[vertInd].a == 0)
                {
                    affected.Add(i);
                    
                    Color clear = colors[vertInd];
                    textColors.Add(clear.WithAlpha(1f));
                }
            }

            // Original vertex positions are kept so each frame's offset is applied from the base
            // position instead of adding up.
            var cachedMeshInfo = info.CopyMeshInfoVertexData();
            var front = 0f;
            bool makeSound = soundSpacing != null;
            double lastSound = 0;

            if (makeSound)
            {
                // The first typing sound is scheduled 0.1s ahead on the DSP clock.
                lastSound = AudioSettings.dspTime + .1;
                SoundCue.TextTyping.Trigger().PlayScheduled(lastSound);
            }

            // Example: with 10 characters and a glow range of 20, the loop runs until the front
            // reaches 50, about 0.42s at speed 120.
            while (front < affected.Count + glowRange * 2)
            {
                front += UnityEngine.Time.deltaTime * textSpeed;
                
                for (int i = 0; i < affected.Count; i++)
                {
                    // Example with a glow range of 20: character 0 stays clear until the front
                    // passes 20 and reaches its own colour at 40. Just past zero it is nearly
                    // white.
                    var alpha = Mathf.Clamp01((front - i - glowRange) * glowMul);

                    var targetColor = (Color32) Color.clear;

                    if (alpha > 0)
                    {
                        targetColor = Color.Lerp(Color.white, textColors[i], alpha);
                    }
                    
                    var charInd = affected[i];
                    var character = info.characterInfo[charInd];

                    // Whitespace has no visible quad, so it is skipped.
                    if (!Char.IsWhiteSpace(character.character))
                    {
                        var matInd = character.materialReferenceIndex;
                        var vertInd = character.vertexIndex;
                        var colors = info.meshInfo[matInd].colors32;

                        for (int j = 0; j < 4; j++)
                            colors[vertInd + j] = targetColor;
                        
                        // dif rises from 0 to 1 as the front moves from i+10 to i+30. The lift
                        // peaks at 15 units when the front is at i+20 and is back to 0 by i+30.
                        var dif = Mathf.Clamp01((front - i - 10) * .05f);
                        var scale = .5f - Mathf.Abs(dif - .5f);
                        var offset = 30f * scale * Vector3.up;
                        var cachedVertices = cachedMeshInfo[matInd].vertices;
                        var vertices = info.meshInfo[matInd].vertices;

                        for (int j = 0; j < 4; j++)
                            vertices[vertInd + j] = cachedVertices[vertInd + j] + offset;
                    }
                    
                }
                // Colour changes are pushed here; vertex positions are then copied into each mesh
                // and its geometry updated.
                textBox.UpdateVertexData(TMP_VertexDataUpdateFlags.All);

                for (int i = 0; i < info.meshInfo.Length; i++)
                {
                    var meshInfo = info.meshInfo[i];
                    info.meshInfo[i].mesh.vertices = meshInfo.vertices;
                    textBox.UpdateGeometry(meshInfo.mesh, i);
                }

                // A new sound is scheduled soundSpacing seconds after the last one once that time
                // has passed. This stops once the front is more than a glow range past the last
                // character.
                if (makeSound && lastSound < AudioSettings.dspTime && front < affected.Count + glowRange)
                {
                    lastSound += soundSpacing.Value;
                    SoundCue.TextTyping.Trigger().PlayScheduled(lastSound);
                }

                yield return null;
            }
            
            // Removes the zero-alpha tags from the string so the text stays visible if the mesh is
            // rebuilt from it.
            textBox.text = textBox.text.Replace("<alpha=#00>", "");
        }
    }
}
