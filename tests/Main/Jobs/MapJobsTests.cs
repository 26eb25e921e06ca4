using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Tests.Start;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Main.Jobs
{
    // The map's jobs of a standard game, played on MainScene started on its own (as the run starts
    // it) through the keys, the handlers a player's clicks reach and the commands they issue.
    [Collection("Engine")]
    public class MapJobsTests : StartedGame
    {
        public MapJobsTests() : base(777)
        {
        }

        /// <summary>A left click at the given point, as the pointer's handler gets it.</summary>
        private static void Click(IUIAware handler, Vector2 at = default)
        {
            handler.Handle(new UIEMouseDown { Button = 0, Position = at });
            EngineHost.RunFrames(30);
        }

        [Fact]
        public void TheInformationTabsDomainPageJumpsToThePlanetsOfAKind()
        {
            GameJobsTests.Colonize(null);
            // i opens the information tab; a click on its domain page's button turns to it.
            _keyboard.Press("i");
            BlkHVAnimButton domain = null;
            Assert.True(Frames.RunUntil(() => (domain = Object.FindObjectsOfType<BlkHVAnimButton>()
                .FirstOrDefault(b => b.ElementText("MainText")?.text == "DOMAIN")) != null, 600));
            Click(domain);

            // A click on a planet kind's name in its row jumps to a planet of that kind.
            var text = Object.FindObjectsOfType<VCLinkActionDispatcher>()
                .Select(d => d.GetComponent<BlkTableColumn>().text)
                .First(t => t.text.Contains("jump/planets_of_kind/"));
            var at = text.textInfo.characterInfo.Select(c => (Vector2)text.transform.TransformPoint((c.bottomLeft + c.topRight) / 2))
                .First(p => TMP_TextUtilities.FindIntersectingLink(text, p, null) >= 0);
            var jumped = new List<INode>();
            var cycler = G.World.Only<CameraCycler>();
            cycler.ListenTo(CameraCycler.Events.JumpedTo, n => jumped.Add(n), cycler);
            Click(text.GetComponentInParent<VCLinkActionDispatcher>(), at);

            var kind = text.textInfo.linkInfo[0].GetLinkID().Split('/')[2];
            Assert.Equal(kind, Assert.IsType<Planet>(Assert.Single(jumped)).Kind.ID);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }
    }
}
