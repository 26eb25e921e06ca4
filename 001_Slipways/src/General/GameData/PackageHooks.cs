/*
 * Base for package lifecycle callbacks; both hooks default to doing nothing.
 */
namespace Slipways.General.GameData {
    public abstract class PackageHooks {
        public virtual void FinishLoading(GamePackage package) {}
        public virtual void BeforeUnloading(GamePackage package) {}
    }
}
