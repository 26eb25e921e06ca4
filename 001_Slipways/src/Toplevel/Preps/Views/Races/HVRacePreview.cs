/*
 * Shows a race portrait by layering one instance of the race's portrait prefab per configured
 * material, optionally above the race's name, description and focus area. During game preparation
 * it also spawns an HVRaceOffers panel, which is discarded together with this preview. Spawn runs
 * Setup at once. Setup moves the view under the given parent, builds the portraits and text, and
 * starts an intro in which the portraits unfold and fade down from high brightness.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Modding.API;
using Slipways.General.Animations;
using Slipways.General.UI;
using Slipways.Main.Empires.Races;
using Slipways.Toplevel.Governing;
using UnityEngine;
using Slipways.General.Localizations;
using Slipways.General.Canvases;

namespace Slipways.Toplevel.Preps.Views.Races {

    [UsesPrefab("Chrome/HVRacePreview")]
    public class HVRacePreview: HeadlessView {
        public RectTransform mainTransform;
        public RectTransform infoTransform;
        public RectTransform portraitContainer;
        public RectTransform infoContainer;
        public CanvasGroup infoGroup;
        public TMPro.TMP_Text infoText;
        public RectTransform detailHost;

        /// <summary>
        /// Each material yields one stacked portrait, and each portrait receives its own copy of
        /// its material.
        /// </summary>
        public Material[] portraitMaterials;

        public class Settings {
            public RectTransform Parent { get; set; }
            public Race Race { get; set; }
            public float Scale { get; set; } = 1;
            public bool ShowRaceInfo { get; set; } = true;
        }

        Settings CurrentSettings { get; set; }

        public float portraitSize = 400f;

        List<SWRacePortraitPrefab> _portraits;

        public override Transform DetermineHost() {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        public static HVRacePreview Spawn(ViewSystem views, Settings settings) {
            var view = views.SpawnHeadless<HVRacePreview>();
            view.Setup(settings);
            return view;
        }

        public void Setup(Settings settings) {
            CurrentSettings = settings;
            InitializeView();
        }

        void InitializeView() {
            // worldPositionStays is false, so the view takes its layout from the new parent
            // instead of keeping its world position.
            mainTransform.SetParent(CurrentSettings.Parent, false);

            _portraits = portraitMaterials.Select(material => {
                var portrait = GameObject.Instantiate(CurrentSettings.Race.Assets.portraitPrefab, portraitContainer).GetComponent<SWRacePortraitPrefab>();

                portrait.SetSize(portraitSize * CurrentSettings.Scale);
                // One copy per portrait, so the brightness changes in AnimateIn leave the shared
                // material asset untouched.
                portrait.SetMaterial(new Material(material));
                portrait.Mask.softness = new Vector2Int(50, 100);
                portrait.Mask.GetComponent<RectTransform>().offsetMin = new Vector2(0, -150);
                portrait.ImageTransform.anchoredPosition += new Vector2(0, 110);
                return portrait;
            }).ToList();


            if (CurrentSettings.ShowRaceInfo) {
                string id = CurrentSettings.Race.ID;
                string name = CurrentSettings.Race.LReference.ToUpperInvariant();
                string desc = Localization.L($"race.{id}.desc");
                string focus = Localization.L($"race.{id}.focus");
                // Appends a half-size blank gap, the localized focus label and the focus in
                // asterisks, then styles the whole text. The result fills the template together
                // with the upper-cased name.
                desc += "<size=50%>\n\n</size>";
                desc += Localization.L("race.focus_area") + " ";
                desc += $"*{focus}*";
                desc = TextStyle.RaceDescription.Apply(desc);
                infoText.text = G.Templating.FillTemplate(infoText.text, name, desc);

                // Offers are shown only in the preparation screens. The preview is passed as owner
                // so the offers panel is discarded with it.
                bool isPreparingGame = (World.Only<IGameGovernor>().GameContext == GameContext.InPreparationScreens);
                if (isPreparingGame) {
                    HVRaceOffers.Spawn(ViewSystem, new HVRaceOffers.Settings() {
                        Owner = this,
                        Parent = detailHost,
                        Race = CurrentSettings.Race,
                    });
                }

            } else {
                infoContainer.gameObject.SetActive(false);
            }

            AnimateIn();
        }

        void AnimateIn() {
            // Tweens transition from 0 to 1 over 0.2 s with an overshoot. Width grows as t^3 and
            // height as t^0.33, so at t = 0.5 the container is 0.125 wide and about 0.80 tall.
            // Brightness runs from 51 at t = 0 through 26 at t = 0.5 down to 1. The clamp keeps it
            // at 1 while the overshoot takes t above 1.
            var transition = 0f;
            DOTween.To(() => transition, 
                v => {
                    transition = v;
                    float x = Mathf.Pow(transition, 3), y = Mathf.Pow(transition, 0.33f);
                    portraitContainer.localScale = new Vector3(x, y, 1);
                    foreach (var portrait in _portraits) {
                        portrait.Material.SetFloat("_Brightness", 1 + (1 - Mathf.Clamp01(transition)) * 50);
                    }
                }, 1, 0.2f)
                .SetEase(Tweening.OutOvershoot(0.1f));
        }
    }
}
