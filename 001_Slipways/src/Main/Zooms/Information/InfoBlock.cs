/*
 * Holds a header and localized text lines for the node info panel, and keeps per-context lists of
 * providers that produce UI blocks for a node. NodeInfoSources registers the default providers at
 * initialization, two for the left panel and two for the right. InfoFor chains whatever the
 * providers of one context yield.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Zooms.Information
{
    public class InfoBlock
    {
        public LocalizedString Header { get; }
        public IReadOnlyList<LocalizedString> Text { get; }

        public InfoBlock(LocalizedString header, IReadOnlyList<LocalizedString> text)
        {
            Header = header;
            Text = text;
        }
        
        /// <summary>
        /// Each element must be a LocalizedString; Cast makes ToList throw InvalidCastException
        /// when one is not.
        /// </summary>
        public InfoBlock(LocalizedString header, IList<object> text)
        {
            Header = header;
            Text = text.Cast<LocalizedString>().ToList();
        }

        public InfoBlock(LocalizedString header, LocalizedString text)
        {
            Header = header;
            Text = new[] {text};
        }
        
        public InfoBlock(LocalizedString header)
        {
            Header = header;
            Text = new List<LocalizedString>();
        }

        public IEnumerable<IUIBlock> GenerateUIBlocks()
        {
            // Lines are joined with a 25%-size empty line as spacing. The text block is skipped
            // when the joined text is blank, leaving only the header window.
            var text = Text.Select(ls => ls.ToString())
                .JoinToString("\n<size=25%>\n</size>");
            var hasText = !string.IsNullOrWhiteSpace(text);
        
            yield return Block.Window(Header, BWindow.Small);
            
            if (hasText)
                yield return Block.Text(text, style: TextStyle.NodeInfo);
        }
    }
    
    [Meve.Worlds.Persistence.Attributes.TransientAttribute]
    public class NodeInfoSources : Meve.Worlds.Models.Model
    {
        protected override void OnInitialize()
        {
            // The left panel gets the industry description and next-level info; the right panel
            // gets effects and projects.
            RegisterProvider(NodeInfoContext.LeftPanel, new NodeInfoProvider(DefaultNodeInfoProviders.IndustryDescription));
            RegisterProvider(NodeInfoContext.LeftPanel, new NodeInfoProvider(DefaultNodeInfoProviders.NextLevelInfo));
            
            RegisterProvider(NodeInfoContext.RightPanel, new NodeInfoProvider(DefaultNodeInfoProviders.EffectsInfo));
            
            RegisterProvider(NodeInfoContext.RightPanel, new NodeInfoProvider(Things.Nodes.Projects.Views.ProjectPanelProvider.ProjectsPanel));
        }


        private Meve.Collections.MultiMap<NodeInfoContext, NodeInfoProvider> _providers
            = new Meve.Collections.MultiMap<NodeInfoContext, NodeInfoProvider>();

            
        public void RegisterProvider(NodeInfoContext context, NodeInfoProvider provider)
        {
            _providers.Add(context, provider);
        }

        public IEnumerable<IUIBlock> InfoFor(INode node, NodeInfoContext context)
        {
            // SelectMany is deferred, so the providers run only when the caller enumerates the
            // result, and again each time it does.
            return _providers.GetValues(context).SelectMany(provider => provider(node));
        }
    }
}
