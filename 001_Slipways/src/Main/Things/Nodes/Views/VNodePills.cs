/*
 * Shows one or two coloured pills with text on a node, using contents supplied by the active view
 * mode. On mount, a coroutine waits until the node has a main view, then pins this label-layer
 * rectangle just inside the top of the node's radius. UpdateView refills the pills whenever it is
 * called.
 */
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.Main.Things.Nodes.Lenses;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views
{
	public class VNodePills : View<Node>
	{
		public GameObject singleGob;
		public GameObject doubleGob;
		public TMP_Text singleText;
		public TMP_Text leftText;
		public TMP_Text rightText;
		public Image singleImage;
		public Image leftImage;
		public Image rightImage;

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
		}

		protected override void OnMount()
		{
			StartCoroutine(CoStick());
		}

		private IEnumerator CoStick()
		{
			var canvasService = Services.Get<CanvasService>();
			// The node's main view may not exist yet when this view mounts, so this checks once
			// per frame until it does.
			while(Target.MainView == null)
			{
				yield return null;
			}
			// The offset is the radius minus 0.1, pointing up; for example, a radius of 1 gives an
			// offset of (0, 0.9, 0).
			canvasService.StickTogether(
				GetComponent<RectTransform>(),
				Target.MainView.transform,
				(Target.NodeView.ObjectRadius - 0.1f) * Vector3.up
			);
		}

		public void UpdateView()
		{
			var pills = World.Only<ViewModes>().ActiveMode.GetPillContents(Target).ToArray();
			
			// Zero pills hides both groups. With three or more, both groups are hidden before the
			// throw below.
			singleGob.SetActive(pills.Length == 1);
			doubleGob.SetActive(pills.Length == 2);
			switch(pills.Length)
			{
				case 0:
					break;
				case 1:
					singleImage.color = pills[0].bg;
					singleText.text = Templating.ProcessString(pills[0].text, null);
					break;
				case 2:
					leftImage.color = pills[0].bg;
					leftText.text = Templating.ProcessString(pills[0].text, null);
					rightImage.color = pills[1].bg;
					rightText.text = Templating.ProcessString(pills[1].text, null);
					break;
				default:
					throw new System.InvalidOperationException("More than two pill items are unsupported in VNodePills.");
			}
		}
	}
}
