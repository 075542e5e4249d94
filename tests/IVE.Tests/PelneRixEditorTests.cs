/*
 * Drives the start program under mono in editor mode, one process per Run call, with a script of
 * menu, click, set, answer, select and dump commands on standard input, and checks both the
 * printed text and the files left under a temporary project root. The constructor builds that
 * root: it copies the UXML views from the repository and writes four bundles into the db folder,
 * two in the group/name/name layout and two loose in the Object folder. IVE_ROOT points the editor
 * at the root. Settings reads persistent/Settings.json, which carries what one run saved into the
 * next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace IVE.Tests
{
    /// <summary>
    /// The PelneRix editor tool (menu LORLELOR_DB) driven through the start's editor mode, one process a run,
    /// on a project folder of its own: the tool's UXML views, a database folder with bundles in the new layout
    /// (Scene/Hall, Props/Lamp) and in the old one (Object/Chair, Object/Stool loose in the group folder).
    /// </summary>
    public sealed class PelneRixEditorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test works on a fresh root and fresh
        /// bundles.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "pelnerix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The database folder sits inside root, so Dispose removes it along with everything else.
        /// </summary>
        readonly string db;

        public PelneRixEditorTests()
        {
            db = Path.Combine(root, "db");
            // The search walks up from the test binaries to the first folder that holds
            // 002_PelneRix. If no parent holds it, GetDirectoryName reaches null at the filesystem
            // root and Path.Combine throws, so the constructor fails.
            var repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "002_PelneRix"))) repo = Path.GetDirectoryName(repo);
            // The views are copied to the same relative path under root that they have in the
            // repository.
            var uxml = Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR Bundles DB", "UXML");
            Directory.CreateDirectory(uxml);
            foreach (var f in Directory.GetFiles(Path.Combine(repo, "002_PelneRix", "Assets", "LORLELOR Bundles DB", "UXML")))
                File.Copy(f, Path.Combine(uxml, Path.GetFileName(f)));
            // Floor has no position and Spot sits at 2,3,0, so Hall's bounds run from (0,0,0) to
            // (2,3,0); CreatePrefabsWithPivotAndCollider checks the pivot and box size against
            // this.
            Bundle("Scene/Hall/Hall", "Scene", "<GameObject name=\"Hall\"><GameObject name=\"Floor\"/><GameObject name=\"Spot\" position=\"2,3,0\"/></GameObject>");
            Bundle("Props/Lamp/Lamp", "Object", "<GameObject name=\"Lamp\" position=\"0,1,0\"/>");
            // Group "Object" with no name folder in between gives db/Object/Chair, Chair.manifest
            // and Chair.xml loose in the group folder, which is the old layout that Setup offers
            // to convert.
            Bundle("Object/Chair", "Object", "<GameObject name=\"Chair\"/>");
            Bundle("Object/Stool", "Object", "<GameObject name=\"Stool\"/>");
        }

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>A bundle: the stand-in's AssetBundle file (a zip of the prefab), its manifest and its xml.</summary>
        void Bundle(string path, string type, string prefab)
        {
            // For example, "Scene/Hall/Hall" becomes db/Scene/Hall/Hall, and its parent folder
            // db/Scene/Hall is created first.
            var file = Path.Combine(db, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The archive holds one entry named after the file, e.g. Hall.prefab. The writer is
            // disposed before the archive, so the entry is flushed before the zip is finished.
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry(Path.GetFileName(file) + ".prefab").Open()))
                w.Write(prefab);
            File.WriteAllText(file + ".manifest", "ManifestFileVersion: 0");
            // The root element and the type attribute are both the group type, and the id is the
            // file name, e.g. <Scene id="Hall" type="Scene" description=""/>.
            File.WriteAllText(file + ".xml", $"<{type} id=\"{Path.GetFileName(file)}\" type=\"{type}\" description=\"\"/>");
        }

        string Run(string commands)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Start.exe") + "\" editor")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = root,
            };
            // IVE_ROOT gives the editor this test's project root.
            psi.EnvironmentVariables["IVE_ROOT"] = root;
            using (var p = Process.Start(psi))
            {
                // Scripts use "{db}" wherever the database path is needed; that path is unique per
                // test, so it is filled in here.
                p.StandardInput.Write(commands.Replace("{db}", db));
                // Closing input ends the script, so the editor runs every command and then exits.
                p.StandardInput.Close();
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output pipe.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // CRLF is folded to "\n" so the multi-line assertions match on any platform.
                return output.Replace("\r\n", "\n");
            }
        }

        /// <summary>
        /// The file is read fresh on every use, so an assertion sees what the last run wrote; it
        /// throws if no run has written it yet.
        /// </summary>
        string Settings => File.ReadAllText(Path.Combine(root, "persistent", "Settings.json"));

        /// <summary>Database setup with the old layout converted, then the tree with every bundle listed.</summary>
        const string Setup = "menu LORLELOR_DB/Database/Setup\nfile {db}\nclick browse_button\nanswer yes\nanswer yes\nclick add_button\n"
            + "menu LORLELOR_DB/Database/Tree View\nclick view_menu\nclick Expand All\n";

        /// <summary>Ticks the bundle's box in the tree through the search filter.</summary>
        static string Tick(params string[] names)
        {
            var s = "";
            // Typing the name into the search filter narrows the tree so that "selected" applies
            // to that bundle's row.
            foreach (var n in names) s += $"set search_filter {n}\nset selected true\n";
            // The closing empty filter shows the whole tree again, so later commands are not
            // limited to the last name. For example, Tick("Hall", "Lamp") yields four set lines
            // plus this one.
            return s + "set search_filter\n";
        }

        /// <summary>
        /// The saved settings select a database path that does not exist. Loading at start drops
        /// it, leaves only db in the dropdown, and rewrites the file with db's bundles.
        /// </summary>
        [Fact]
        public void SettingsLoadedAtStartDropMissingDatabases()
        {
            Directory.CreateDirectory(Path.Combine(root, "persistent"));
            File.WriteAllText(Path.Combine(root, "persistent", "Settings.json"),
                "{\"SelectedDatabase\":\"/gone\",\"Databases\":[{\"Path\":\"/gone\"},{\"Path\":\"" + db + "\"}]}");
            var output = Run("menu LORLELOR_DB/Database/Tree View\ndump Databases\n");
            Assert.Contains($"DropdownField #Databases \"Database\" = {db} [{db}]", output);
            Assert.DoesNotContain("/gone", Settings);
            Assert.Contains("\"Name\":\"Hall\"", Settings);
            Assert.Contains("\"Name\":\"Lamp\"", Settings);
        }

        /// <summary>
        /// A second add of the same folder is refused as a duplicate. Clicking its entry and
        /// answering yes ahead of the prompt removes it, which leaves the saved list empty.
        /// </summary>
        [Fact]
        public void DatabaseSetupAddsConvertsAndRemoves()
        {
            var output = Run(Setup + "click add_button\nclick " + db + "\nanswer yes\nclick remove_button\n");
            Assert.Contains("  is an old version.", output);
            // After Setup's second yes, the loose Chair and Stool files have moved into their own
            // Object/Chair and Object/Stool folders.
            Assert.True(File.Exists(Path.Combine(db, "Object", "Chair", "Chair")));
            Assert.True(File.Exists(Path.Combine(db, "Object", "Stool", "Stool.xml")));
            Assert.Contains("  An element named " + db + " already exists in the list", output);
            Assert.Contains("  Are you sure you want to remove the following elements?\n  " + db, output);
            Assert.Contains("\"Databases\":[]", Settings);
        }

        /// <summary>
        /// One run covers several steps. A description is set through the filter, Lamp is renamed
        /// in place and saved, an unsaved description on Hall is undone by Reset, and the "selected
        /// only" filter is applied.
        /// </summary>
        [Fact]
        public void TreeViewFiltersRenamesDescribesSavesAndResets()
        {
            var output = Run(Setup + Tick("Chair") + "set search_filter chair\nset description Oak chair\nset search_filter\n"
                + "dblclick Lamp\nset Lamp Lantern\nkey Return\nframes 1\nclick save_button\n"
                + "set search_filter hall\nset description Lost\nset search_filter\nclick reset_button\n"
                + Tick("Chair") + "set selected_filter true\ndump tree\n");
            Assert.Contains("Oak chair", File.ReadAllText(Path.Combine(db, "Object", "Chair", "Chair.xml")));
            // The rename moves the bundle folder and renames its files, so Props/Lamp becomes
            // Props/Lantern with Lantern.xml.
            Assert.True(File.Exists(Path.Combine(db, "Props", "Lantern", "Lantern.xml")));
            Assert.Contains("\"Name\":\"Lantern\"", Settings);
            // Reset reloads the saved settings: the unsaved description is gone, the saved one stays.
            Assert.DoesNotContain("Lost", output);
            Assert.Contains("TextField #description = Oak chair", output);
            // With "selected only", the unticked bundles are hidden.
            Assert.DoesNotContain("Label #name \"Lantern\"", output);
        }

        /// <summary>
        /// The Save entry of the database menu writes descriptions to the bundle xml files just as
        /// save_button does.
        /// </summary>
        [Fact]
        public void SaveOfTheDatabaseMenuWritesTheDescriptions()
        {
            Run(Setup + "set search_filter chair\nset description Oak chair\nset search_filter\nclick database_menu\nclick Save\n");
            Assert.Contains("Oak chair", File.ReadAllText(Path.Combine(db, "Object", "Chair", "Chair.xml")));
        }

        [Fact]
        public void LoadSelectedBundlesIntoTheScene()
        {
            // Overwriting Lamp with plain text makes it unreadable as a zip, so its load fails
            // while the others succeed.
            File.WriteAllText(Path.Combine(db, "Props", "Lamp", "Lamp"), "not a bundle");
            var output = Run(Setup + Tick("Hall", "Lamp", "Chair") + "click bundles_menu\nclick Load Selected\nselect Hall Chair\n");
            // The report runs by group (Object, Props, Scene), not in the order the boxes were
            // ticked, and a failed bundle does not stop the rest.
            Assert.Contains("  Loaded (Object, Chair)\n  Error loading (Props, Lamp)\n  Loaded (Scene, Hall)", output);
            Assert.Contains("selected: Hall, Chair", output);
        }

        /// <summary>
        /// Delete with nothing ticked only warns. After ticking, the confirmation lists the bundles
        /// by group, and yes removes their whole folders while untouched Stool stays.
        /// </summary>
        [Fact]
        public void DeleteSelectedBundles()
        {
            var output = Run(Setup + "click bundles_menu\nclick Delete Selected\n" + Tick("Hall", "Chair")
                + "answer yes\nclick bundles_menu\nclick Delete Selected\n");
            Assert.Contains("  No bundles selected!", output);
            Assert.Contains("  (Object, Chair)\n  (Scene, Hall)", output);
            Assert.False(Directory.Exists(Path.Combine(db, "Scene", "Hall")));
            Assert.False(Directory.Exists(Path.Combine(db, "Object", "Chair")));
            Assert.True(Directory.Exists(Path.Combine(db, "Object", "Stool")));
        }

        /// <summary>
        /// Three attempts are checked. With nothing ticked the move is refused, Apply without a
        /// group is refused, and after choosing Scene both bundles move with all their files.
        /// </summary>
        [Fact]
        public void MoveSelectedBundlesToAnotherGroup()
        {
            var output = Run(Setup + "click bundles_menu\nclick Move Selected to Group\n" + Tick("Chair", "Lamp")
                + "click bundles_menu\nclick Move Selected to Group\nclick Apply\nclick Scene\nclick Apply\n");
            Assert.Contains("  No selected item to move!", output);
            Assert.Contains("  Choose the group to move the selected items to!", output);
            // Paths are printed with a backslash between group and name.
            Assert.Contains("  Object\\Chair\n  Props\\Lamp\n  Moved to Scene group in database", output);
            Assert.True(File.Exists(Path.Combine(db, "Scene", "Chair", "Chair")));
            Assert.True(File.Exists(Path.Combine(db, "Scene", "Lamp", "Lamp.xml")));
            Assert.False(Directory.Exists(Path.Combine(db, "Props", "Lamp")));
        }

        /// <summary>
        /// Adding "scene" is refused because Scene already exists, so the duplicate check ignores
        /// case. Removing Props deletes its folder together with the Lamp bundle inside it.
        /// </summary>
        [Fact]
        public void ManageBundleGroups()
        {
            var output = Run(Setup + "click group_button\nset add_text Lights\nclick add_button\nset add_text scene\nclick add_button\n"
                + "click Props\nanswer yes\nclick remove_button\ndump tree\n");
            Assert.Contains("  An element named scene already exists in the list", output);
            Assert.True(Directory.Exists(Path.Combine(db, "Lights")));
            Assert.False(Directory.Exists(Path.Combine(db, "Props")));
            Assert.Contains("\"Name\":\"Lights\"", Settings);
            Assert.Contains("Label #name \"Lights\"", output);
        }

        [Fact]
        public void CreateSceneAndObjectBundles()
        {
            // Two prefabs under Assets/Props are created, to be selected for object bundles.
            var assets = Path.Combine(root, "002_PelneRix", "Assets", "Props");
            Directory.CreateDirectory(assets);
            File.WriteAllText(Path.Combine(assets, "Vase.prefab"), "<GameObject name=\"Vase\"/>");
            File.WriteAllText(Path.Combine(assets, "Cup.prefab"), "<GameObject name=\"Cup\"/>");
            // A light-mapped Hall: its floor's renderer in LightMap/mapconfig.json, whose texture bundle names the
            // light map baked into the project.
            File.Delete(Path.Combine(db, "Scene", "Hall", "Hall"));
            // Hall is rebuilt so that its Floor has a MeshRenderer, the renderer that
            // mapconfig.json addresses as /Hall/Floor.
            Bundle("Scene/Hall/Hall", "Scene", "<GameObject name=\"Hall\"><GameObject name=\"Floor\"><Component type=\"UnityEngine.MeshRenderer\"/></GameObject></GameObject>");
            var lightMap = Path.Combine(db, "Scene", "Hall", "LightMap");
            var baked = Path.Combine(root, "002_PelneRix", "Assets", "Hall", "Lightmap-0.png");
            Directory.CreateDirectory(lightMap);
            Directory.CreateDirectory(Path.GetDirectoryName(baked));
            File.WriteAllText(baked, "png");
            using (var zip = ZipFile.Open(Path.Combine(lightMap, "Lightmap-0"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(baked, "Lightmap-0.png");
            // The manifest's asset line names the light map file baked under Assets/Hall.
            File.WriteAllText(Path.Combine(lightMap, "Lightmap-0.manifest"), "ManifestFileVersion: 0\nAssets:\n- Assets/Hall/Lightmap-0.png\n");
            // Offset-scale (0.5, 0.5, 0.25, 0) is what the rebuilt Hall must carry over, and the
            // second run changes x to 0.75.
            File.WriteAllText(Path.Combine(lightMap, "mapconfig.json"), "{\"rendererInfos\":[{\"path\":\"/Hall/Floor\",\"lightmapIndex\":0,"
                + "\"lightmapOffsetScale\":{\"x\":0.5,\"y\":0.5,\"z\":0.25,\"w\":0}}],\"lightmaps\":[{\"name\":\"Lightmap-0\"}],\"lightmapsDir\":[],\"lightmapsShadow\":[]}");
            // First the object bundle menu runs with no selection (disabled), then with Vase and
            // Cup selected. CreatePrefab is tried with assets rather than scene objects selected
            // (disabled). Hall is loaded, the scene bundle is tried on Floor (refused, not a root)
            // and then made from Hall, with yes accepting the prompt.
            var output = Run(Setup + "menu LORLELOR_DB/Create Bundle/Object\nselect Assets/Props/Vase.prefab Assets/Props/Cup.prefab\n"
                + "menu LORLELOR_DB/Create Bundle/Object\nmenu LORLELOR_DB/CreatePrefab\nclick view_menu\nclick Expand All\n" + Tick("Hall") + "click bundles_menu\nclick Load Selected\n"
                + "select Floor\nmenu LORLELOR_DB/Create Bundle/Scene\nselect Hall\nanswer yes\nmenu LORLELOR_DB/Create Bundle/Scene\n"
                + "menu LORLELOR_DB/Database/Tree View\nclick view_menu\nclick Expand All\ndump tree\n");
            Assert.Contains("menu: 'LORLELOR_DB/Create Bundle/Object' is disabled", output);
            Assert.Contains("  Object\\Vase\n  Object\\Cup\n  Created in database", output);
            Assert.Contains("menu: 'LORLELOR_DB/CreatePrefab' is disabled", output);
            Assert.Contains("  It is not a root GameObject of the scene.", output);
            Assert.Contains("  Scene\\Hall\n  Created in database", output);
            foreach (var f in new[] { "Object/Vase/Vase", "Object/Cup/Cup.manifest", "Object/Cup/Cup.xml", "Scene/Hall/Hall",
                "Scene/Hall/RenderingLighting/RenderingLightingScene.json", "Scene/Hall/RenderingLighting/RenderingLightingEnvironment.json",
                "Scene/Hall/LightMap/Lightmap-0", "Scene/Hall/LightMap/Lightmap-0.manifest" })
                Assert.True(File.Exists(Path.Combine(db, f)), f);
            // The new light map holds the renderer as the loaded scene set it.
            var map = Path.Combine(lightMap, "mapconfig.json");
            Assert.Contains("{\"path\":\"/Hall/Floor\",\"lightmapIndex\":0,\"lightmapOffsetScale\":{\"x\":0.5,\"y\":0.5,\"z\":0.25", File.ReadAllText(map));
            Assert.Contains("<Object id=\"Vase\" type=\"Object\"", File.ReadAllText(Path.Combine(db, "Object", "Vase", "Vase.xml")));
            // The temporary asset folder used while building bundles is removed afterwards.
            Assert.False(Directory.Exists(Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR_Temp")));
            Assert.Contains("Label #name \"Vase\"", output);
            // The new bundles load back: Vase as the object it was made from; Hall with its renderer set by the light map
            // (not by its prefab): an offset changed in mapconfig.json is in a prefab made from the loaded scene.
            File.WriteAllText(map, File.ReadAllText(map).Replace("\"x\":0.5", "\"x\":0.75"));
            // This run does no Setup: the database comes from the settings the first run saved.
            output = Run("menu LORLELOR_DB/Database/Tree View\nclick view_menu\nclick Expand All\n" + Tick("Vase", "Hall") + "click bundles_menu\nclick Load Selected\n"
                + "menu LORLELOR_DB/Refresh all Bundles\nselect Hall\nmenu LORLELOR_DB/CreatePrefab\nclick Confirm\n");
            Assert.Contains("  Loaded (Object, Vase)", output);
            // The x changed in mapconfig.json shows up in the prefab, e.g. 0.75,0.5,0.25,0, in the
            // same x,y,z,w order as the file.
            Assert.Contains("<field name=\"lightmapScaleOffset\">0.75,0.5,0.25,0</field>",
                File.ReadAllText(Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR_Prefab", "Hall.prefab")));
        }

        /// <summary>
        /// A prefab of a freshly loaded instance is refused. After Refresh all Bundles the same
        /// object is accepted and Hall.prefab is written.
        /// </summary>
        [Fact]
        public void RefreshAllBundlesForgetsLoadedObjects()
        {
            var output = Run(Setup + Tick("Hall") + "click bundles_menu\nclick Load Selected\nselect Hall\nmenu LORLELOR_DB/CreatePrefab\n"
                + "menu LORLELOR_DB/Refresh all Bundles\nmenu LORLELOR_DB/CreatePrefab\nclick Confirm\n");
            Assert.Contains("  because it is an instance created by a Load Bundle operation", output);
            Assert.Contains("window closed: Create Prefab", output);
            Assert.Contains("  Created Assets/LORLELOR_Prefab/Hall.prefab", output);
        }

        [Fact]
        public void CreatePrefabsWithPivotAndCollider()
        {
            // The first CreatePrefab runs before anything is loaded, which is why the menu reports
            // it disabled.
            var output = Run("menu LORLELOR_DB/CreatePrefab\n" + Setup + Tick("Hall", "Lamp") + "click bundles_menu\nclick Load Selected\n"
                + "menu LORLELOR_DB/Refresh all Bundles\nselect Hall Floor Lamp\nmenu LORLELOR_DB/CreatePrefab\nset Pivot true\nset Collider Box\nclick Confirm\n");
            Assert.Contains("menu: 'LORLELOR_DB/CreatePrefab' is disabled", output);
            // Floor, a child of the selected Hall, is not a row of its own.
            Assert.Contains("  Created Assets/LORLELOR_Prefab/Hall.prefab\n  Created Assets/LORLELOR_Prefab/Lamp.prefab", output);
            var hall = File.ReadAllText(Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR_Prefab", "Hall.prefab"));
            // Pivot at the centre of the bounds (0,0,0)-(2,3,0), and a box collider around them.
            Assert.Contains("position=\"-1,-1.5,0\"", hall);
            Assert.Contains("<field name=\"size\">2,3,0</field>", hall);
            Assert.True(File.Exists(Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR_Prefab", "Lamp.prefab")));
        }

        [Fact]
        public void CreatePrefabOpenedAgainTakesTheNewSelection()
        {
            // The window is opened for Hall and then again for Lamp; the second opening replaces
            // the selection, so only Lamp.prefab is made.
            var output = Run(Setup + Tick("Hall", "Lamp") + "click bundles_menu\nclick Load Selected\nmenu LORLELOR_DB/Refresh all Bundles\n"
                + "select Hall\nmenu LORLELOR_DB/CreatePrefab\nselect Lamp\nmenu LORLELOR_DB/CreatePrefab\nclick Confirm\n");
            Assert.Contains("  Created Assets/LORLELOR_Prefab/Lamp.prefab", output);
            Assert.False(File.Exists(Path.Combine(root, "002_PelneRix", "Assets", "LORLELOR_Prefab", "Hall.prefab")));
        }

        [Fact]
        public void ToolsWithoutDatabaseSetupWarn()
        {
            // With no database set up, both tools only warn.
            var output = Run("menu LORLELOR_DB/Database/Tree View\nmenu LORLELOR_DB/Create Bundle/Scene\n");
            Assert.Contains("  To view the structure of a database, you must have previously performed the datatabase setup", output);
            Assert.Contains("  To create a bundle, you must have previously performed the database setup", output);
            // A settings file that does not parse is logged at the start; the editor goes on and the setup writes a new one.
            Directory.CreateDirectory(Path.Combine(root, "persistent"));
            File.WriteAllText(Path.Combine(root, "persistent", "Settings.json"), "{bad");
            // Here the second answer is no, so the old layout is left as it is.
            output = Run("menu LORLELOR_DB/Database/Setup\nfile {db}\nclick browse_button\nanswer yes\nanswer no\nclick add_button\n");
            // The unparsable settings surface as an exception in the PelneRix.Startup type
            // initializer. The run goes on, and Setup writes a valid file afterwards.
            Assert.Contains("[Exception] TypeInitializationException: The type initializer for 'PelneRix.Startup' threw an exception.", output);
            Assert.Contains("\"Name\":\"Hall\"", Settings);
        }

        [Fact]
        public void ValidationListsOnlyCompleteBundleFoldersAndRefusedConversionKeepsOldLayout()
        {
            // Lamp loses its manifest, so its folder no longer counts as a complete bundle.
            File.Delete(Path.Combine(db, "Props", "Lamp", "Lamp.manifest"));
            Run("menu LORLELOR_DB/Database/Setup\nfile {db}\nclick browse_button\nanswer yes\nanswer no\nclick add_button\n");
            // Lamp, now incomplete, and Chair, still loose in the Object folder because conversion
            // was refused, are both left out of the saved list; Hall stays.
            Assert.DoesNotContain("\"Lamp\"", Settings);
            Assert.DoesNotContain("\"Chair\"", Settings);
            Assert.Contains("\"Name\":\"Hall\"", Settings);
            Assert.True(File.Exists(Path.Combine(db, "Object", "Chair.xml")));
        }
    }
}
