using Meve.Worlds.Views;

namespace Slipways.General.ViewPools
{
    public static class PoolableViewExtensions
    {
        /// <summary>
        /// Returns a poolable view to the pool that it's loaned from.
        /// Throws an exception if the view is not actively being used.
        /// </summary>
        public static void Return(this IPoolable view)
        {
            // Pool is null exactly when the view sits unused in a pool, so returning it twice
            // fails here.
            if (view.Pool == null)
            {
                throw new System.InvalidOperationException("Cannot return this view, it is currently inactive.");
            }
            view.Pool.Return(view);
        }
    }
}
