/*
 * A named group holding a list of bundles, with lookup by bundle name and a selection flag that
 * cascades to the bundles it holds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelneRix
{
    public class BundleGroup : IBundleOrGroup
    {
        // default
        public string Description { get; set; } = "";
        // begin node
        private bool selected = false;
        public string Name { get; set; } = "";
        public List<Bundle> Bundles = new List<Bundle>();
        [JsonIgnore]
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Setting the flag pushes the same value to each bundle in the list at that
                // moment; bundles added later keep their own flag.
                foreach (Bundle b in Bundles) b.Selected = value;
            }
        }
        public BundleGroup()
        {
        }

        public BundleGroup(string name)
        {
            Name = name;
        }

        public BundleGroup(string name, List<Bundle> bundles)
        :
            this(name)
        {
            this.Bundles = bundles;
        }
        public Bundle GetBundle(string bundle)
        {
            // Returns the first bundle whose name matches exactly, or null.
            return Bundles.Find(x => x.Name == bundle);
        }
        public bool ExistBundle(string bundle)
        {
            return GetBundle(bundle) != null;
        }
    }
}
