/*
 * Attaches the qualities named by a project kind to the node the project is built on. Node-local
 * qualities are attached once in OnCreate and tied to this element's lifetime. Kinds flagged as
 * using global qualities instead add each quality to the registry's global set in OnInitialize.
 * The quality expressions come from the kind's static list, unless its rules supply a qualities
 * function, which is then called with the node.
 */
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Projects {
    public class BuiltProject: Element<INode> {

        [Saved] public ProjectKind Kind { get; private set; }
        public INode Node => ParentModel;

        BuiltProject() { }

        public BuiltProject(ProjectKind kind) {
            Kind = kind;
        }

        /// <summary>
        /// Runs only at creation, so each lifetime tie is made once; the tie detaches the quality
        /// when this element is discarded.
        /// </summary>
        protected override void OnCreate() {
            var registry = World.Only<QualityRegistry>();
            var expressions = QualityExpressions();
            if (!Kind.UsesGlobalQualities) {
                foreach (var expression in expressions) {
                    Qualities.INodeQuality quality = registry.Get(expression);
                    quality.Source = Kind;
                    registry.AttachForTheLifetimeOf(quality, ParentModel, this);
                }
            }
        }
            
        /// <summary>
        /// Unlike OnCreate, this adds to the registry's automatic set, which carries no [Saved]
        /// attribute.
        /// </summary>
        protected override void OnInitialize() {
            var registry = World.Only<QualityRegistry>();
            var expressions = QualityExpressions();
            if (Kind.UsesGlobalQualities) {
                foreach (var expression in expressions) {
                    Qualities.INodeQuality quality = registry.Get(expression);
                    quality.Source = Kind;
                    registry.EstablishGlobally(quality);
                }
            }
        }
            
        System.Collections.Generic.IReadOnlyList<string> QualityExpressions() {
            System.Collections.Generic.IReadOnlyList<string> expressions = 
                Kind.QualityExpressions;
            // A rules-supplied qualities function replaces the static list. Its result is cast
            // element by element to string, so a non-string entry throws.
            if (Kind.Rules.qualities != null) {
                expressions = ((System.Collections.IEnumerable)Kind.Rules.qualities(Node))
                    .Cast<string>().ToList();
            }
            return expressions;
        }
    }
}
