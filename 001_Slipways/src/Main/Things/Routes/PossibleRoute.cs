/*
 * Describes a candidate trade route: a product, the consumer it goes to, the connections it
 * travels, and optionally an existing need it satisfies. Desirability is computed once, at
 * construction, from how well the need matches and from the path length. Realize turns the
 * candidate into a TradeRoute and induces a need when none was given. Equality ignores path and
 * desirability, so candidates for the same product, consumer and need compare equal even along
 * different paths.
 */
using Newtonsoft.Json;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Routes
{
    [System.Serializable]
    public struct PossibleRoute : System.IEquatable<PossibleRoute>
    {
        [JsonProperty] public readonly Product product;
        [JsonProperty] public readonly INode consumer;
        [JsonProperty] public readonly Need need;
        [JsonProperty] public readonly IConnection[] path;
        [JsonProperty] public readonly int desirability;
        [JsonProperty] public bool offerOnly;

        public INode Producer => product.Producer;
        
        private PossibleRoute(Product product, INode consumer, Need need, IConnection[] path)
        {
            this.product = product;
            this.consumer = consumer;
            this.need = need;
            this.path = path;
            desirability = StandardDesirability(product, need, path);
            offerOnly = false;
        }

        public static PossibleRoute InducingNeed(Product product, INode consumer, IConnection[] path)
        {
            return new PossibleRoute(product, consumer, null, path);
        }

        public static PossibleRoute ForNeed(Product product, Need need, IConnection[] path)
        {
            return new PossibleRoute(product, need.Consumer, need, path);
        }

        /// <summary>
        /// The flag is set on this value and a copy is returned; copies taken earlier keep
        /// offerOnly false.
        /// </summary>
        public PossibleRoute MakeOfferOnly()
        {
            offerOnly = true;
            return this;
        }

        /// <summary>
        /// Builds a fresh value, so desirability is recomputed for the new path and offerOnly goes
        /// back to false.
        /// </summary>
        public PossibleRoute ReplacePath(IConnection[] newPath)
        {
            return new PossibleRoute(product, consumer, need, newPath);
        }

        /// <summary>
        /// Starts at 201. Example: a need for this product's resource with ImportCount 2 over a
        /// 3-step path gives 201 - 20 - 3 = 178. The same path with no need gives 201 - 100 - 3 =
        /// 98. A need for a different resource with ImportCount 0 also gives 201 - 100 - 3 = 98.
        /// </summary>
        private static int StandardDesirability(Product product, Need need, IConnection[] path)
        {
            var d = 201;

            if (need != null && need.AskingFor != product.Resource) // Make sure we don't settle for the wrong thing
                d -= 100;

            if (need == null) // Induced needs are undesirable - matching needs are better
                d -= 100;

            if (need != null) // Routes that are demanded multiple times are preferred
                d -= need.ImportCount * 10;

            d -= path.Length; // Everything else being equal, prefer the shorter path to the longer one.
            return d;
        }

        public bool Equals(PossibleRoute other)
        {
            return Equals(product, other.product) && Equals(consumer, other.consumer) && Equals(need, other.need);
        }

        public override bool Equals(object obj)
        {
            return obj is PossibleRoute && Equals((PossibleRoute) obj);
        }

        /// <summary>
        /// Hashes the same three fields that Equals compares; consumer and need may be null and
        /// hash as 0, while product is dereferenced directly.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = product.GetHashCode();
                hashCode = (hashCode * 397) ^ (consumer?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (need?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public TradeRoute Realize()
        {
            if (need == null)
                return TradeRoute.InducingNeed(product, consumer, path);
            else
                return TradeRoute.ForExistingNeed(product, need, path);
        }

        public override string ToString()
        {
            return $"{product.Producer} => {product.Resource} => {consumer}";
        }
    }
}
