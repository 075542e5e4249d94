using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using UnityEngine;

namespace PelneRix {
	/// <summary>
	/// A content entry described by one XML file whose root holds id, type and description, with an
	/// AssetBundle of the same base name in the same folder.
	/// </summary>
	public class DbContent {
		public string XmlFile { get; protected set; } = "";
		public XDocument Xml { get; protected set; }
		public string Error { get; protected set; }
		public string type = "None";
		public string id = "";
		public string description = "";
		string AssetName { get { return Path.Combine(Directory, Path.GetFileNameWithoutExtension(XmlFile)); } }
		string LightMapDir { get { return Path.Combine(Directory, "LightMap"); } }
		/// <summary>
		/// Empty when the XML path is unset or the file is missing, so AssetName then becomes just
		/// the base file name.
		/// </summary>
		string Directory { get {
			if(XmlFile.Length <= 0 || !File.Exists(XmlFile))
				return "";
			return Path.GetDirectoryName(XmlFile);
		} }
		List<object> bundles;
		public GameObject go { get; protected set; }

		public DbContent() {

		}

		/// <summary>
		/// Inizialize the data base content.
		/// </summary>
		/// <param name="xmlFile">Xml file path of the data base content.</param>
		public DbContent(string xmlFile, string name) {
			// When the file is missing, Xml stays null and id takes the given name, so Load later
			// reports the entry as invalid.
			if(File.Exists(xmlFile)) {
				XmlFile = xmlFile;
				Xml = XDocument.Load(xmlFile);
				ReadXml();
			}
			else {
				Xml = null;
				id = name;
			}
		}

		/// <summary>
		/// Read the Xml Database file and store the properties.
		/// </summary>
		public void ReadXml() {
			// Xml must not be null here, since only its Document and Root are checked.
			if(Xml.Document == null || Xml.Document.Root == null)
				return;
			XElement root = Xml.Document.Root;

			// Get id value from xml file
			XAttribute attr = root.Attribute("id");
			if(attr != null)
				id = attr.Value;

			// Get type value from xml file
			attr = root.Attribute("type");
			if(attr != null) {
				// Only types listed in Shared.PredefinedBundles are kept, matched without regard
				// to case; anything else becomes "None".
				type = Shared.PredefinedBundles.Find(x => {
					return x.ToLower() == attr.Value.ToLower();
				});
				if(type == null)
					type = "None";
			}

			// Get description value from xml file
			attr = root.Attribute("descrizione");
			if(attr != null)
				description = attr.Value;

			// Get description value from xml file
			attr = root.Attribute("description");
			if(attr != null)
				description = attr.Value;
		}

		/// <summary>
		/// Write the database content.
		/// </summary>
		public void WriteXml() {
			if(Xml.Document == null || Xml.Document.Root == null)
				return;
			XElement root = Xml.Document.Root;
			root.SetAttributeValue("id", id);
			root.SetAttributeValue("type", type);
			root.SetAttributeValue("description", description);
			Xml.Document.Save(XmlFile);
		}

		/// <summary>
		/// Create an xml file in the specified path.
		/// </summary>
		public void CreateXml(string path) {
			if(!System.IO.Directory.Exists(path)) {
				System.IO.Directory.CreateDirectory(path);
			}
			Xml = new XDocument(
				new XDeclaration("1.0", "UTF-8", "yes"));
			string root = "";
			// The root element name follows the type: "Scene" for scenes, "Object" for everything
			// else.
			if(type == "Scene")
				root = type;
			else
				root = "Object";
			XElement field = new XElement(root);
			Xml.Add(field);
			XmlFile = path + "/" + id + ".xml";
			WriteXml();
		}

		/// <summary>
		/// Change the file path and the xml database attributes.
		/// </summary>
		public void ChangeId(string newId) {			
			string contentFolder = Path.GetDirectoryName(XmlFile);
			// Get all files that start with the database id.
			// Nb: the content folder contains the id name.
			DirectoryInfo info = new DirectoryInfo(contentFolder);
			// One or more asset + xml file.
			FileInfo[] files = info.GetFiles(id + "*");
			id = newId;
			// Writes the new id into the XML before the move, while XmlFile still points at the
			// old path.
			WriteXml();
			foreach(FileInfo f in files) {
				string newFile = Path.Combine(contentFolder, newId + f.Extension);
				File.Move(f.FullName, newFile);
				if(f.Extension == ".xml")
					XmlFile = newFile;
			}
			// rename the folder.
			string newFolder = Path.Combine(Path.GetDirectoryName(contentFolder), newId);
			System.IO.Directory.Move(contentFolder, newFolder);
			XmlFile = Path.Combine(newFolder, Path.GetFileName(XmlFile));
		}

		/// <summary>
		/// Load an AssetBundle and instantiate, store the GameObject inside "GameObject".
		/// </summary>
		public GameObject Load(bool loadLighting = true) {
			Error = "";
			// The selected bundle is not a valid LORLELOR Bundle.
			if(Xml == null || id.Length == 0) {
				Error = XmlFile + " is not a valid LORLELOR Assset!";
				return null;
			}
			// Try to Load the AssetBundle.
			AssetBundle asset = AssetBundle.LoadFromFile(AssetName);
			if(asset == null) {
				Error = "Failed AssetBundle.LoadFromFile operation!";
				return null; 
			}
			// Loading the asset.
			Object go = asset.LoadAsset<GameObject>(asset.name);
			if(go == null) {
				Error = "Could not find GameObject in " + asset.name + " asset"
					+ System.Environment.NewLine
					+ "(file: " + AssetName + ")";
				asset.Unload(false);
				return null;
			}
			this.go = Object.Instantiate(go) as GameObject;
			// Unload(false) keeps the loaded objects, so the instance stays valid once the bundle
			// is released.
			asset.Unload(false);
			if(this.go == null) {
				Error = "Could not find Instantiate GameObject from " + asset.name + " asset"
					+ System.Environment.NewLine
					+ "(file: " + AssetName + ")";
				return null;
			}
			// Set the name of the instance to the id of the database file.
			this.go.name = id;
			Shared.UnityObjectList.Add(this.go);
			if(loadLighting)
				LoadLighting();
			return this.go;

		}

		/// <summary>
		/// Load the Scene lighting from the "LightMap" folder inside the bundle file linked to this xml file.
		/// </summary>
		public void LoadLighting() {
			// Baked lighting only applies to Scene entries.
			if(type == "Scene") {
				if(System.IO.Directory.Exists(LightMapDir)) {
					LightMap.Load(LightMapDir, go);
				}
				// The bundle list from the first call is reused on later calls.
				if(bundles == null)
					bundles = RenderingLighting.Set(System.IO.Path.Combine(Directory, "RenderingLighting"));
				else
					RenderingLighting.Set(System.IO.Path.Combine(Directory, "RenderingLighting"), bundles);
			}
		}
	}
}
