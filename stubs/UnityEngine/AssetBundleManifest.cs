// Stand-in for UnityEngine.AssetBundleManifest: the names of the bundles of a build.
namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        readonly string[] bundles;

        internal AssetBundleManifest(string[] bundles) { this.bundles = bundles; }

        public string[] GetAllAssetBundles() => (string[])bundles.Clone();
    }
}
