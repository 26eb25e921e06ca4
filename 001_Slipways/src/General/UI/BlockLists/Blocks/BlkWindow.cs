/*
 * Window block that puts a framed panel into a block list and nests the following blocks inside
 * it. BWindow stores the title and loose options, and fills in values from a WindowLook preset
 * wherever the caller gave none. AddTo escapes any open nesting, spawns the window prefab, and
 * sets or removes the header. It then applies sizes, padding, spacing, alignment, panel colours
 * and the reference from the options, adds the window and drills into its content container.
 * BlkWindow is the spawned component whose parts AddTo fills; its reference id defaults to window.
 */
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General.UI.LayoutExtensions;
using Slipways.Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkWindow : MonoBehaviour, IFindableComponent
	{
		public TMP_Text titleText;
		public TMP_Text rightText;
		public Image premaskPanel;
		public Image transparencyPanel;
		public RectTransform targetContainer;
		public RectTransform header;
		public RectTransform accordionHost;
		
		public object ReferenceId { get; set; } = "window";
	}

	public class BWindow : IUIBlock
	{
		public class WindowLook
		{
			public string prefab;
			public Color? maskColor;
			public Color? panelColor;
			public Vector4? defaultPadding;
			public TextStyle headerStyle;
		}

		public static readonly WindowLook Normal = new() {
			maskColor = new Color(0.14f, 0.14f, 0.2f, 1f),
			panelColor = new Color(0.15f, 0.15f, 0.245f, 0.36f)
		};

		public static readonly WindowLook Big = new() {
			prefab = "BlkBigWindow"
		};

		public static readonly WindowLook Small = new() {
			prefab = "BlkBigWindowSmall"
		};
		
		public static readonly WindowLook SmallStub = new() {
			prefab = "BlkBigWindowSmall",
			defaultPadding = new Vector4(0, 0, 10, 0)
		};
		
		public static readonly WindowLook SmallUnshaded = new() {
			prefab = "BlkBigWindowSmallUnshaded" 
		};
		
		public static readonly WindowLook NoChrome = new() {
			prefab = "BlkBigWindowNoChrome" 
		};
		
		public static readonly WindowLook Shaded = new() {
			prefab = "BlkShadedWindow"
		};
		
		public static readonly WindowLook ShadedBacked = new() {
			prefab = "BlkShadedWindowBacked"
		};
		
		public static readonly WindowLook Transparent = new() {
			maskColor = new Color(0.25f, 0.25f, 0.275f, 1f),
			panelColor = new Color(0.15f, 0.15f, 0.245f, 0.3f)
		};
		
		public static readonly WindowLook BigDialog = new() {
			maskColor = new Color(0.14f, 0.14f, 0.2f, 1f),
			panelColor = new Color(0.15f, 0.15f, 0.245f, 0.36f),
			headerStyle = TextStyle.BigDialogHeader,
		};
		
		public static readonly WindowLook TooltipDark = new() {
			maskColor = new Color(.14f, .14f, .14f, 1f),
			panelColor = Color.black.WithAlpha(0.75f)
		};
		
		public static readonly WindowLook Stub = new() {
			maskColor = new Color(0.14f, 0.14f, 0.2f, 1f),
			panelColor = new Color(0.15f, 0.15f, 0.245f, 0.36f),
			defaultPadding = new Vector4(0f, 0f, 0f, 0f)
		};
		
		public BWindow(string title, WindowLook variant = null, string additionalText = null)
			: this(title, "variant", variant, "additionalText", additionalText)
		{
		}
		
		private BlockOptions Options { get; }

		public BWindow(string title, params object[] options)
		{
			Options = new BlockOptions(options);
			Options.Set("title", title);
			
			var variant = Options.Get<WindowLook>("variant");
			// Preset values only fill options the caller did not pass, so explicit options
			// override the preset.
			if (variant != null)
			{
				Options.SetIfMissing("maskColor", variant.maskColor);
				Options.SetIfMissing("panelColor", variant.panelColor);
				Options.SetIfMissing("headerStyle", variant.headerStyle);
				Options.SetIfMissing("prefab", variant.prefab);
				Options.SetIfMissing("padding", variant.defaultPadding);
			}
		}

		public void Padding(float top, float right, float bottom, float left)
		{
			// The padding is packed as (top, right, bottom, left).
			Options.Set("padding", new Vector4(top, right, bottom, left));
		}

		public void Padding(Vector4 padding)
		{
			Options.Set("padding", padding);
		}

		public void AddTo(HVBlockList list)
		{
			// Nested containers are escaped so the window sits at the top level, and a 5 gap is
			// added only when nesting had to be closed.
			if (list.NestingLevel > 0)
			{
				while (list.NestingLevel > 0) list.EscapeUp();
				list.AddSpace(this, 5f);
			}
			
			var wnd = Block.SpawnUI<BlkWindow>(Options.Get<string>("prefab"));

			var vGroup = wnd.targetContainer.GetComponent<VGroup>();
			var layout = wnd.GetComponent<LayoutElement>();
			
			var style = Options.Get<TextStyle>("headerStyle");
			
			// Both texts are templated with the header style and upper-cased.
			var title = Options.GetTemplated("title", style: style).Uppercase();
			var additionalText = Options.GetTemplated("additionalText", style: style).Uppercase();
			if (string.IsNullOrEmpty(title))
			{
				// Without a title the header is removed and the top padding is copied from the
				// bottom padding.
				Object.Destroy(wnd.header.gameObject);
				vGroup.padding.top = vGroup.padding.bottom;
			}
			else
			{
				wnd.titleText.text = title;
			}

			// The right-hand text is switched on only when additionalText is non-null.
			if (additionalText != null)
			{
				wnd.rightText.gameObject.SetActive(true);
				wnd.rightText.text = additionalText;
			}


			Options.ApplySizes(layout);
			// Sizes apply to both the window and its content container.
			Options.ApplySizes(wnd.targetContainer.GetComponent<LayoutElement>());
			Options.ApplyHeight(layout);
			Options.ApplyPadding(vGroup);
			Options.ApplySpacing(vGroup);
			Options.ApplyAlignment(vGroup);
			Options.ApplyColor("maskColor", wnd.premaskPanel);
			Options.ApplyColor("panelColor", wnd.transparencyPanel);
			Options.IfSet<object>("reference", r => wnd.ReferenceId = r);
			
			list.Add(this, wnd);
			// Blocks added next go inside the window's content container.
			list.DrillDown(wnd.targetContainer);
		}
	}
}
