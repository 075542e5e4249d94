/*
 * Connects a bundle's XML descriptor to its id, type and description fields, and turns the bundle
 * into a scene object. The string constructor loads the XML when the file exists, and ReadXml
 * copies the root attributes into the fields. WriteXml pushes the fields back and saves them.
 * CreateXml builds a new descriptor in a folder, and ChangeId renames the files and the folder to
 * a new id. Load opens the AssetBundle file that sits next to the XML and instantiates its prefab.
 * For "Scene" contents, Load then calls LoadLighting, which applies light maps and rendering
 * settings from subfolders of the same directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace PelneRix
{
    /// <summary>
    /// Bundle content described by an xml file
    /// </summary>
    public class DbContent
    {
        /// <summary>
        /// Holds the list returned by the first RenderingLighting.Set call. Later calls pass this
        /// list back in.
        /// </summary>
        private List<object> bundles;
        public XDocument Xml { get; protected set; }
        public string Error { get; protected set; }
        public GameObject go { get; protected set; }
        /// <summary>
        /// Stays "None" unless ReadXml finds a "type" attribute that matches an entry in
        /// Shared.PredefinedBundles.
        /// </summary>
        public string type = "None";
        public string id = "";
        public string description = "";
        public string XmlFile { get; protected set; } = "";

        /// <summary>
        /// New Empty Content
        /// </summary>
        public DbContent() { }
        /// <summary>
        /// New Content from Presat Xml 
        /// </summary>
        /// <param name="xmlFile">The xml file with valid LORLELOR asset contents</param>
        public DbContent(string xmlFile, string name)
        {
            // If the file is missing, Xml is null, XmlFile stays "" and only the id comes from
            // name, so a later Load reports this content as not valid.
            if (File.Exists(xmlFile))
            {
                XmlFile = xmlFile;
                Xml = XDocument.Load(xmlFile);
                ReadXml();
            }
            else
            {
                Xml = null;
                id = name;
            }
        }

        /// <summary>
        /// Read the loaded XML containing information about the prefab and copy it to the properties of the class
        /// </summary>
        public void ReadXml()
        {
            // Returns without changing any field when the document has no root element.
            if (Xml.Document == null || Xml.Document.Root == null)
                return;
            var root = Xml.Document.Root;

            var attr = root.Attribute("id");
            if (attr != null)
            {
                id = attr.Value;
            }
            attr = root.Attribute("type");
            if (attr != null)
            {
                // The match ignores case, but the stored value uses the list's own spelling. The
                // exact comparisons with "Scene" in CreateXml and LoadLighting therefore work
                // whatever case the file used.
                type = Shared.PredefinedBundles.Find(x => x.ToLower() == attr.Value.ToLower());
                if (type == null)
                {
                    type = "None";
                }
            }
            // When both "descrizione" and "description" are present, the later "description" read
            // wins. WriteXml writes back only "description".
            attr = root.Attribute("descrizione");
            if (attr != null)
            {
                description = attr.Value;
            }
            attr = root.Attribute("description");
            if (attr != null)
            {
                description = attr.Value;
            }
        }

        /// <summary>
        /// Save the content properties to the 'XmlFile'
        /// </summary>
        public void WriteXml()
        {
            if (Xml.Document == null || Xml.Document.Root == null)
                return;
            var root = Xml.Document.Root;

            // SetAttributeValue adds each attribute or replaces an existing one, so the root ends
            // up with exactly these three values.
            root.SetAttributeValue("id", id);
            root.SetAttributeValue("type", type);
            root.SetAttributeValue("description", description);
            // Saves to XmlFile, which CreateXml sets before it calls this method.
            Xml.Document.Save(XmlFile);
        }

        public void CreateXml(string path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // Starts a new document that replaces any XML loaded before.
            Xml = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));

            string tp;
            // The root element is named "Scene" for scene contents and "Object" for everything
            // else, so type "None" gives <Object>.
            if (type == "Scene")
            {
                tp = type;
            }
            else
            {
                tp = "Object";
            }
            var Root = new XElement(tp);
            Xml.Add(Root);

            // For example, path "Db/Trees/Oak" with id "Oak" gives "Db/Trees/Oak/Oak.xml".
            XmlFile = path + "/" + id + ".xml";
            WriteXml();
        }
        public void ChangeId(string newId)
        {
            var bundle = Path.GetDirectoryName(XmlFile);
            DirectoryInfo dirInfo = new DirectoryInfo(bundle);
            // Collects the files that start with the current id before the id changes, so the
            // search uses the old name.
            FileInfo[] filesInDir = dirInfo.GetFiles(id + "*");
            id = newId;
            // Writes the new id into the XML while it still has its old file name; the file is
            // renamed below.
            WriteXml();
            foreach (FileInfo file in filesInDir)
            {
                // Each file keeps its extension and takes newId as its base name, so "Oak.xml"
                // becomes "Pine.xml" when newId is "Pine".
                var filepath = Path.Combine(bundle, newId + file.Extension);
                File.Move(file.FullName, filepath);
                if (file.Extension == ".xml")
                {
                    XmlFile = filepath;
                }
            }
            // Renames the bundle folder itself to newId inside its parent folder.
            System.IO.Directory.Move(bundle, Path.Combine(Path.GetDirectoryName(bundle), newId));
        }
        public GameObject Load(bool loadLighting = true)
        {
            Error = "";
            // Error is cleared on each call, so an empty Error after a non-null return means the
            // load succeeded.
            if (Xml is null || id.Length == 0)
            {
                Error = XmlFile + " is not a valid LORLELOR Assset!";
                return null;
            }
            // AssetName is the XML path without its extension. For example, "Db/Trees/Oak/Oak.xml"
            // loads the bundle file "Db/Trees/Oak/Oak".
            AssetBundle assetBundle = AssetBundle.LoadFromFile(AssetName);
            if (assetBundle == null)
            {
                Error = "Failed AssetBundle.LoadFromFile operation!";
                return null;
            }
            // Looks up the prefab by the bundle's own name, so the bundle must contain a
            // GameObject with that name.
            var prefab = assetBundle.LoadAsset<GameObject>(assetBundle.name);
            if (prefab == null)
            {
                Error = "Could not find GameObject in " + assetBundle.name + " asset" + Environment.NewLine + "(file: " + AssetName + ")";
                // Unload(false) frees the bundle but keeps loaded assets. The instance is created
                // before the unload on the success path.
                assetBundle.Unload(false);
                return null;
            }
            go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            assetBundle.Unload(false);
            if (go == null)
            {
                Error = "Could not find Instantiate GameObject from " + assetBundle.name + " asset" + Environment.NewLine + "(file: " + AssetName + ")";
                return null;
            }
            // The instance is renamed to the content id and recorded in Shared.UnityObjectList.
            go.name = id;
            Shared.UnityObjectList.Add(go);
            if (loadLighting)
            {
                LoadLighting();
            }
            return go;
        }
        public void LoadLighting()
        {
            // Only "Scene" contents carry lighting data.
            if (type == "Scene")
            {
                if (System.IO.Directory.Exists(LightMapDir))
                {
                    LightMap.Load(LightMapDir, go);
                }

                // The first call stores the list that Set returns; later calls hand the same list
                // back to Set.
                if (bundles == null)
                {
                    bundles = RenderingLighting.Set(Path.Combine(Directory, "RenderingLighting"));
                }
                else
                {
                    RenderingLighting.Set(Path.Combine(Directory, "RenderingLighting"), bundles);
                }

            }
        }
        private string AssetName => Path.Combine(Directory, Path.GetFileNameWithoutExtension(XmlFile));
        private string LightMapDir => Path.Combine(Directory, "LightMap");
        /// <summary>
        /// Directory is empty when XmlFile is empty or no longer exists. AssetName then becomes
        /// just the bare file name.
        /// </summary>
        private string Directory => XmlFile.Length <= 0 || !File.Exists(XmlFile) ? "" : Path.GetDirectoryName(XmlFile);
    }
}
