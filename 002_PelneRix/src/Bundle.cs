/*
 * A named bundle entry with a description and a selection flag that is left out of JSON
 * serialization.
 */
using Newtonsoft.Json;

namespace PelneRix
{
    public class Bundle : IBundleOrGroup
    {
        // default
        public string Description { get; set; } = "";
        // begin node
        public string Name { get; set; }
        [JsonIgnore]
        public bool Selected { get; set; }
        // end node

        public Bundle()
        {
        }
        public Bundle(string name)
        {
            Name = name;
        }
    }
}
