// Stand-in for the LMP licence asset's admin settings (LMP_Settings.Default_Settings): the server address
// (setting LMP_SERVER_URL, see LMP_variables) and the product and user lists, read from the JSON file named
// by the setting LMP_DATA ({"products":[{"id":1,"product":"..."}],"users":[{"id":1,"username":"..."}]});
// without one both lists are empty. There is no admin key.
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LMP_Settings
{
    public class Default_Settings : MonoBehaviour
    {
        static Default_Settings instance;

        public static Default_Settings Instance
        {
            get
            {
                if (instance == null) new GameObject(nameof(Default_Settings)).AddComponent<Default_Settings>().Load();
                return instance;
            }
        }

        /// <summary>1 once fresh data is in ArrayProducts / ArrayUsers; the admin screen moves it on.</summary>
        public int LoadedProducts;
        public int LoadedUsers;
        public string ArrayProducts;
        public string ArrayUsers;
        public string hiddenKey = "";
        public string SiteToPostURL;
        public int itemID;

        void Awake() => Load();

        void Load()
        {
            if (instance != null && instance != this) return;
            instance = this;
            SiteToPostURL = LMP_variables.ServerUrl;
            var file = LMP_variables.DataFile;
            var data = file.Length > 0 ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            ArrayProducts = new JObject { ["records"] = data["products"] ?? new JArray() }.ToString();
            ArrayUsers = new JObject { ["records"] = data["users"] ?? new JArray() }.ToString();
            LoadedProducts = 1;
            LoadedUsers = 1;
        }
    }
}
