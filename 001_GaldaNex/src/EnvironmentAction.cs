/*
 * Handles the environment file commands: new, open, save, save as, and export as a single package
 * file. Each public entry point starts a coroutine that first waits for ActionManager.SaveChanges
 * and then works on IVE_Main.manager and its xmlFile. Opening hides the UI and shows a loading
 * indicator, unpacks a package into a sibling folder if needed, loads an XML and restores the UI.
 * Export copies the config directory and every referenced media file into a temporary folder,
 * rewrites paths in the live manager to relative Database paths, saves, restores the manager from
 * a snapshot, then zips the folder. Unpack and export pass paths between methods through instance
 * fields, so each must run one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using SFB;
using UnityEngine;
using UnityEngine.UIElements;
using System.Xml.Linq;
using Cursor = UnityEngine.Cursor;
using CursorLockMode = UnityEngine.CursorLockMode;
using Application = UnityEngine.Application;
using GaldaNex;

/// <summary>
/// The methods are called from menu actions; as a MonoBehaviour it must sit on an active
/// GameObject, since its work runs through StartCoroutine.
/// </summary>
public class EnvironmentAction : MonoBehaviour
{
    /// <summary>
    /// Extension that marks a package: Open unpacks any path ending with it, export names its
    /// output with it, and the Open() dialog filter uses it without the dot.
    /// </summary>
    private const string PackageExtension = ".ivepackage";

    /// <summary>
    /// Set by InternalOpen and read by UnZipAndLoad. The destination is the package path without
    /// its extension, so Demo.ivepackage unpacks into a folder named Demo beside it.
    /// </summary>
    private string FileToUnZip = "";
    private string UnZipDestination = "";

    public void New()
    {
        // Returns at once; the work runs as a coroutine over later frames.
        StartCoroutine(InternalNew());
    }

    private IEnumerator InternalNew()
    {
        // Waits until the open environment is saved before CloseAll discards its windows, so no
        // edit is lost.
        yield return StartCoroutine(InternalSave());
        ActionManager.Instance.CloseAll(true);
        string defaultDir = Path.GetDirectoryName(IVE_Main.IveSceneManager);
        string selectedFile = StandaloneFileBrowser.SaveFilePanel("Select a working directory and a file name", defaultDir, "NewEnvironment", "xml");
        // An empty result means the dialog was cancelled; the saved environment stays loaded, but
        // its windows are already closed.
        if (string.IsNullOrEmpty(selectedFile))
        {
            yield break;
        }
        // The default environment is written first, because UpdateRecent only records files that
        // are valid environments and LoadXml needs the file on disk.
        IVE_Main.manager.SaveDefault(selectedFile);
        UpdateRecent(selectedFile);
        IVE_Main.LoadXml(selectedFile);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void Open(string path)
    {
        StartCoroutine(InternalOpen(path));
    }

    private IEnumerator InternalOpen(string path)
    {
        // Both paths are made absolute, trailing backslashes are dropped and they are compared
        // ignoring case, so a relative or differently capitalised path to the open file still
        // matches. The check is skipped when no environment is loaded.
        if (!string.IsNullOrEmpty(IVE_Main.IveSceneManager) && string.Compare(Path.GetFullPath(path).TrimEnd('\\'), Path.GetFullPath(IVE_Main.IveSceneManager).TrimEnd('\\'), System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            Engine.Message("L'Environment" + System.Environment.NewLine + Path.GetFullPath(path) + System.Environment.NewLine + "e' quello attualmente aperto");
            yield break;
        }

        // Pending edits are flushed and all windows closed before the scene is torn down.
        yield return StartCoroutine(ActionManager.Instance.SaveChanges());
        ActionManager.Instance.CloseAll(true);
        yield return null;

        // After one frame for the close to take effect, waits until the timeline panel has
        // finished hiding.
        yield return new WaitWhile(() => { return ActionManager.Instance.TimeLineAction.Hiding; });
        // Hides the UI and shows the loading indicator; each branch below leads to OnLoaded when
        // it completes, which reverses this.
        OnOpen();
        Performer.Play.HidePerformer();
        Transform overlayPath = IVE_Main.IVE_ROOT.transform.Find("Overlay Path");
        if (overlayPath != null)
        {
            // DestroyImmediate removes the leftover overlay object before the scene reset instead
            // of at the end of the frame; one more frame is waited afterwards.
            DestroyImmediate(overlayPath.gameObject);
            yield return null;
        }
        // With no current scene there is nothing to reset.
        IVE_Main.manager.GetCurrentScene()?.Reset();
        // The comparison is exact and case-sensitive and includes the dot, so only a lower-case
        // .ivepackage ending is unpacked; every other path is loaded as XML.
        if (Path.GetExtension(path) == PackageExtension)
        {
            FileToUnZip = path;
            UnZipDestination = Path.ChangeExtension(path, null);
            if (Directory.Exists(UnZipDestination))
            {
                // An existing folder with the package's name needs the user's consent. Yes deletes
                // and unpacks again; any other answer restores the UI and loads nothing.
                DialogResult button = WindowsMessageBox.Request("Esiste gia' una directory di nome " + System.Environment.NewLine + UnZipDestination + System.Environment.NewLine + "Vuoi sovrascriverla?", "Richiesta");
                // UnZipOverwrite starts its own coroutine, so this coroutine does not wait for the
                // unpack.
                UnZipOverwrite(button);
            }
            else
            {
                yield return StartCoroutine(UnZipAndLoad(false));
            }
        }
        else
        {
            yield return StartCoroutine(Load(path));
        }
    }

    /// <summary>
    /// Records the file as recent, then loads the XML, rebuilds the carousel colliders and restores
    /// the UI, each step waiting for the one before it.
    /// </summary>
    private IEnumerator Load(string path)
    {
        UpdateRecent(path);
        yield return StartCoroutine(IVE_Main.LoadXmlCoroutine(path));
        yield return StartCoroutine(IVE_Main.UpdateAllCarouselCollider());
        OnLoaded();
    }

    private void OnOpen()
    {
        UIManager.RootPanel.style.display = DisplayStyle.None;
        Engine.ShowLoading(true);
    }

    private void OnLoaded()
    {
        // The performer is reset only after the new scene is loaded.
        Performer.Play.ResetPerformer();
        Engine.ShowLoading(false);
        UIManager.RootPanel.style.display = DisplayStyle.Flex;
    }

    public void Open()
    {
        // The dialog filter takes extensions without a dot, so the dot is stripped from the
        // constant.
        var extension = new[] { new ExtensionFilter("Environment Files", "xml", PackageExtension.Replace(".", "")) };
        var paths = StandaloneFileBrowser.OpenFilePanel("Choose an Environment", "", extension, false);
        // Single selection; an empty array means the dialog was cancelled.
        if (paths.Length == 0)
        {
            return;
        }
        Open(paths[0]);
    }

    /// <summary>
    /// Keeps up to ten recent environments, newest first, in the product settings XML, and makes
    /// the file the default IveSceneManager value. Example: opening C with A, C and B stored, all
    /// still on disk, gives C, A, B. Stored entries whose files are gone are dropped.
    /// </summary>
    private void UpdateRecent(string file)
    {
        file = Path.GetFullPath(file);
        // Invalid files leave the settings untouched.
        if (!IVE_Main.manager.IsValidEnvironment(file))
        {
            return;
        }

        // The settings file is the product name plus .xml. Being relative, it is read and written
        // against the working directory.
        XElement xelem = Engine.xml.LoadXML(Application.productName + ".xml");
        var settings = xelem.Element("CustomSettings").Element("group").Elements("setting");
        // The settings must contain a setting with id RecentIveSceneManager and one with id
        // IveSceneManager, and every setting needs an id attribute; these lookups do not handle
        // their absence.
        var recentFiles = settings.FirstOrDefault(x => x.Attribute("id").Value == "RecentIveSceneManager");
        var valueFiles = recentFiles.Elements("value");
        var list = new List<string> { file };
        var count = 1;
        foreach (var value in valueFiles)
        {
            if (value.Value != file && File.Exists(value.Value))
            {
                list.Add(Path.GetFullPath(value.Value));
                count++;
                // count already includes the new file, so the list stops at ten entries.
                if (count >= 10)
                {
                    break;
                }
            }
        }
        // The old value elements are removed together and the new list is appended in order, so
        // the stored order matches the menu.
        valueFiles.Remove();
        foreach (var fname in list)
        {
            recentFiles.Add(new XElement("value", fname));
        }
        var recentFile = settings.FirstOrDefault(x => x.Attribute("id").Value == "IveSceneManager");
        // The defaultValue element is created on first use and overwritten after that.
        if (recentFile.Element("defaultValue") == null)
        {
            recentFile.Add(new XElement("defaultValue", file));
        }
        else
        {
            recentFile.Element("defaultValue").Value = file;
        }
        xelem.Save(Application.productName + ".xml");
        ActionManager.Instance.MenuBarAction.UpdateEnvironmentRecent(list);
    }

    private void UnZipOverwrite(DialogResult button)
    {
        // Only Yes replaces the existing folder. Otherwise the loading indicator from OnOpen is
        // cleared and the current state is kept.
        if (button == DialogResult.Yes)
        {
            StartCoroutine(UnZipAndLoad(true));
        }
        else
        {
            OnLoaded();
        }
    }

    /// <summary>
    /// Unpacks FileToUnZip into UnZipDestination and loads the first .xml found at the top level of
    /// that folder. Subfolders are not searched. If there are several XML files, the one picked
    /// depends on the file system's order.
    /// </summary>
    private IEnumerator UnZipAndLoad(bool delete)
    {
        if (delete)
        {
            // Recursive delete, so files left from an earlier unpack cannot mix with the new ones.
            Directory.Delete(UnZipDestination, true);
        }
        Directory.CreateDirectory(UnZipDestination);
        LightBuzz.Archiver.Archiver.Decompress(FileToUnZip, UnZipDestination);
        var info = new DirectoryInfo(UnZipDestination);
        FileInfo[] fi = info.GetFiles("*.xml");
        if (fi.Length == 0)
        {
            // Without an XML there is nothing to load; the UI is restored and the unpacked files
            // stay on disk.
            Engine.Message("Non ho trovato alcun file xml nella directory " + UnZipDestination);
            OnLoaded();
            yield break;
        }
        var path = fi[0].FullName;
        yield return StartCoroutine(Load(path));
    }

    public void Save()
    {
        StartCoroutine(InternalSave());
    }

    /// <summary>
    /// Writes to the manager's current xmlFile only after pending changes are flushed.
    /// </summary>
    private IEnumerator InternalSave()
    {
        yield return StartCoroutine(ActionManager.Instance.SaveChanges());
        IVE_Main.manager.SaveAs(IVE_Main.manager.xmlFile);
    }

    public void SaveAs()
    {
        StartCoroutine(InternalSaveAs());
    }

    /// <summary>
    /// Saves under a new name, then copies the config directory and each chart's data table into
    /// the new file's folder. Tables with an empty path are skipped, and same-named files there are
    /// overwritten. A cancelled dialog returns an empty string and nothing is written.
    /// </summary>
    private IEnumerator InternalSaveAs()
    {
        yield return StartCoroutine(ActionManager.Instance.SaveChanges());
        var extensions = new[] { new ExtensionFilter("Environment File", "xml") };
        var name = Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile);
        var dir = Path.GetDirectoryName(IVE_Main.manager.xmlFile);
        name = StandaloneFileBrowser.SaveFilePanel("Save " + name + " as", dir, name + ".xml", extensions);
        if (name.Length > 0)
        {
            IVE_Main.manager.SaveAs(name);
            IVE_Main.CopyConfigDir(name);
            var path = Path.GetDirectoryName(name);
            foreach (var chartData in IVE_MainChart.ChartDataManager.ChartData)
            {
                if (chartData.Option.DataTable.Length > 0)
                {
                    File.Copy(chartData.Option.DataTable, Path.Combine(path, Path.GetFileName(chartData.Option.DataTable)), true);
                }
            }
        }
    }

    public void Export()
    {
        StartCoroutine(InternalExport());
    }

    /// <summary>
    /// Asks for a destination folder for a package named after the current XML file. If a package
    /// with that name already exists there, export runs only on Yes. ExecuteExport is started but
    /// not awaited, so this coroutine ends before the export does.
    /// </summary>
    private IEnumerator InternalExport()
    {
        yield return StartCoroutine(ActionManager.Instance.SaveChanges());
        var message = "Selelct a directory to export " + Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile) + " Data Package";
        var dir = Path.GetDirectoryName(IVE_Main.manager.xmlFile);
        var paths = StandaloneFileBrowser.OpenFolderPanel(message, dir, false);
        if (paths.Length == 0)
        {
            yield break;
        }
        // Kept in a field because ExecuteExport reads it later.
        DirectoryToExport = paths[0];
        var packageName = Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile) + PackageExtension;
        var packagePath = Path.Combine(DirectoryToExport, packageName);
        if (File.Exists(packagePath))
        {
            DialogResult button = WindowsMessageBox.Request("Esiste gia' un Data Package di nome " + System.Environment.NewLine + packagePath + System.Environment.NewLine + "Vuoi sovrascriverlo?", "Richiesta");
            if (button == DialogResult.Yes)
            {
                StartCoroutine(ExecuteExport());
            }
            yield break;
        }

        StartCoroutine(ExecuteExport());
    }

    private string DirectoryToExport;
    private string ExportDestinationDir;

    /// <summary>
    /// Builds the package in a temporary folder, rewrites the live manager's elements to point at
    /// the copies, saves it there, restores the manager, then moves the folder into place and
    /// compresses it. FinalizeExport turns the archive into the package.
    /// </summary>
    private IEnumerator ExecuteExport()
    {
        // Shows a message with no close button; the frames waited around ShowWindow let it appear
        // before the file work blocks the main thread.
        UIManager.GetWindowController<MessageController>().Initialize(new MessageController.Data()
        {
            Text = "Operazione in corso ... Attendere prego!",
            ShowCloseButton = false,
            Align = TextAnchor.UpperCenter
        });
        yield return null;
        UIManager.ShowWindow<MessageController>(false);
        yield return null;
        // For Demo.xml exported to a folder Out, the destination is Out\Demo. The staging folder
        // is that name followed by the current tick count.
        ExportDestinationDir = Path.Combine(DirectoryToExport, Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile));
        DirectoryInfo tmpDir = Directory.CreateDirectory(ExportDestinationDir + System.DateTime.Now.Ticks);
        // Snapshot of the manager. The rewriting below edits the live manager so that SaveAs
        // writes package-relative paths, and it is restored from this copy both after saving and
        // on error.
        var safeCopyIveSceneManager = new GaldaNex.Manager();
        safeCopyIveSceneManager.CopyFrom(IVE_Main.manager);
        // The config directory is copied under its own folder name inside the staging folder.
        var configDir = Path.Combine(tmpDir.FullName, Path.GetFileName(IVE_Main.IveConfigDirectory));
        IVE_Main.CopyDirectory(IVE_Main.IveConfigDirectory, configDir, true);
        // Rimuovo tutto
        var subdirs = Directory.GetDirectories(configDir);
        // Only subfolders named after a scene id survive in the copy.
        foreach (var subdir in subdirs)
        {
            var dirName = Path.GetFileName(subdir);
            if (IVE_Main.manager.Scenes.Find(x => x.id == dirName) == null)
            {
                Directory.Delete(subdir, true);
            }
        }
        // A .xlsx file is kept only if its full file name, extension included, equals a scene id.
        var files = Directory.GetFiles(configDir, "*.xlsx");
        foreach (var file in files)
        {
            var name = Path.GetFileName(file);
            if (IVE_Main.manager.Scenes.Find(x => x.id == name) == null)
            {
                File.Delete(file);
            }
        }
        // Aggiorno i path
        XElement el = null;
        // On any exception the manager is restored, the staging folder deleted, and the element
        // being rewritten (held in el) is appended to the error message. C# forbids yield return
        // inside a try that has a catch, so everything in this block runs within one frame.
        try
        {
            foreach (GaldaNex.Scene scene in IVE_Main.manager.Scenes)
            {
                foreach (Item item in scene.object3dList)
                {
                    // Each item's element is looked up by scene and item id, and CopyItem rewrites
                    // its path attribute in place.
                    el = IVE_Main.manager.GetSceneItemElement(scene.id, item.id);
                    CopyItem(item, ref el, tmpDir);
                }
                foreach (Carousel carousel in scene.carouselList)
                {
                    foreach (Item item in carousel.itemList)
                    {
                        el = IVE_Main.manager.GetCarouselItemElement(scene.id, carousel.id, item.id);
                        CopyItem(item, ref el, tmpDir);
                    }
                }
                foreach (PerformerSettings performer in scene.performers)
                {
                    // Only movie performers reference a file to carry into the package.
                    if (Performer.Play.TypeIsMovie(performer.type))
                    {
                        el = IVE_Main.manager.GetPerformerElement(scene.id, performer.index);
                        PerformerMovie(performer, ref el, tmpDir);
                    }
                }
                // Timeline: qui funziona in maniera diversa, devo controllare le tracce e di li ricavare il path del file audio corrispondente a ogni timeline
                XElement sceneElement = IVE_Main.manager.GetSceneElement(scene.id);
                foreach (GaldaNex.Timeline timeline in scene.Timelines)
                {
                    XElement timelineElement = IVE_Main.manager.GetSceneTimelineElement(sceneElement, timeline.id);
                    // XML is matched to the model by position: the i-th track element goes with
                    // Tracks[i], and the j-th child of a track element with Events[j]. The scene
                    // XML and the model must therefore list tracks and events in the same order.
                    for (int i = 0; i < timeline.Tracks.Count; i++)
                    {
                        GaldaNex.Track track = timeline.Tracks[i];
                        var trackElement = timelineElement.Elements("track").ElementAt(i);
                        if (track.Type == GaldaNex.TrackType.Audio)
                        {
                            el = trackElement;
                            // The track's item is resolved to a file path, copied into
                            // Database/Audio, and the attribute is set to the relative path.
                            var src = IVE_Main.IVE_Loader.GetPath(track.Item);
                            el.SetAttributeValue("item", CopyToDB(tmpDir, src, "Audio"));
                        }
                        else if (track.Type == GaldaNex.TrackType.Performer)
                        {
                            // devo passare attraverso le track di timeline per raccogliere i riferimenti ai movie
                            for (int j = 0; j < track.Events.Count; j++)
                            {
                                if (Performer.Play.TypeIsMovie(track.Events[j].Performer.type))
                                {
                                    el = trackElement.Elements().ElementAt(j);
                                    PerformerMovie(track.Events[j].Performer, ref el, tmpDir);
                                }
                            }
                        }
                        else if (track.Type == GaldaNex.TrackType.Slide)
                        {
                            // devo passare attraverso le track di timeline per raccogliere i riferimenti alle immagini
                            // Qui trovo gli eventi di tipo slide set, in questi devo sostituire i riferimenti alle immagini e copiarle nel DB
                            // NOTA: devo utilizzare SlideSetEvent che e' un clone dell'originale e NON SlideSet
                            for (int j = 0; j < track.Events.Count; j++)
                            {
                                el = trackElement.Elements().ElementAt(j);
                                if (track.Events[j].Type == GaldaNex.EventType.SlideSet)
                                {
                                    // Removes image elements at any depth under the event, then
                                    // appends one image element per file, directly under the
                                    // event, each holding its Database/Image path.
                                    el.Descendants("image")
                                        .Remove();
                                    foreach (var image in track.Events[j].SlideSetEvent.FilePaths) 
                                    {
                                        var src = IVE_Main.IVE_Loader.GetPath(image);
                                        el.Add(new XElement("image", CopyToDB(tmpDir, src, "Image")));
                                    }
                                }
                            }
                        }
                        else if (track.Type == GaldaNex.TrackType.Overlay)
                        {
                            // devo passare attraverso le track di timeline per raccogliere i riferimenti alle immagini
                            for (int j = 0; j < track.Events.Count; j++)
                            {
                                el = trackElement.Elements().ElementAt(j);
                                // Only overlays with an image background carry a file.
                                if (track.Events[j].Overlay.Background.ImageBackground)
                                {
                                    var src = IVE_Main.IVE_Loader.GetPath(track.Events[j].Overlay.Background.ImagePath);
                                    el.SetAttributeValue("image", CopyToDB(tmpDir, src, "Image"));
                                }
                            }
                        }
                    }
                }
            }
            // A Unity object tests false when it is null or destroyed, so with no chart manager no
            // charts are exported.
            if (IVE_MainChart.ChartDataManager)
            {
                var chartDir = Path.Combine("Database", "Grafici");
                // Links in a table are relative to the table's folder, the config copy. That
                // folder sits one level below the package root, which holds Database.
                var chartDirToManager = Path.Combine("..\\Database", "Grafici");
                DirectoryInfo chartDirInfo = Directory.CreateDirectory(Path.Combine(tmpDir.FullName, chartDir));
                foreach (var chartData in IVE_MainChart.ChartDataManager.ChartData)
                {
                    if (chartData.Option.DataTable.Length > 0)
                    {
                        // el is set here and below so that a failure reports the table or file
                        // being handled.
                        el = new XElement(System.Xml.XmlConvert.EncodeLocalName("_" + Path.GetFileName(chartData.Option.DataTable).Replace(' ', '_')), "");
                        // The table's name as an XML name, for the elements of the linked files below.
                        var tableName = System.Xml.XmlConvert.EncodeLocalName(Path.GetFileName(chartData.Option.DataTable).Replace(' ', '_'));
                        var destCharts = Path.Combine(configDir, Path.GetFileName(chartData.Option.DataTable));
                        // The data table is copied into the config copy unless a file with that
                        // name is already there, for instance from the config directory copy.
                        CopyIfNotExists(chartData.Option.DataTable, destCharts);
                        // For each cluster, the current links are saved, the linked files copied
                        // into Database/Grafici and the links rewritten as relative hyperlinks
                        // with DataLink and ImageLink cleared. The cluster is written into the
                        // package's table at index z, and then the saved links are put back.
                        for (int z = 0; z < chartData.Cluster.Count; z++)
                        {
                            var cluster = chartData.Cluster[z];
                            // The open scene's links, put back once the package's table is written.
                            var links = (cluster.DataLink, cluster.HyperLink);
                            var pointLinks = cluster.Point.Select(point => (point.ImageLink, point.HyperLink)).ToList();
                            var src = cluster.FromLink();
                            if (File.Exists(src))
                            {
                                el = new XElement(tableName, src);
                                CopyIfNotExists(src, Path.Combine(chartDirInfo.FullName, Path.GetFileName(src)));
                                cluster.DataLink = null;
                                cluster.HyperLink = Path.Combine(chartDirToManager, Path.GetFileName(src));
                            }
                            foreach (var point in cluster.Point)
                            {
                                src = point.FromLink();
                                if (File.Exists(src))
                                {
                                    el = new XElement(tableName, src);
                                    CopyIfNotExists(src, Path.Combine(chartDirInfo.FullName, Path.GetFileName(src)));
                                    point.ImageLink = null;
                                    point.HyperLink = Path.Combine(chartDirToManager, Path.GetFileName(src));
                                }
                            }
                            // The cluster is written to the copy in the staging folder, not to the
                            // original table.
                            BelneTec.Utils.SaveCluster(destCharts, z, cluster, false);
                            (cluster.DataLink, cluster.HyperLink) = links;
                            // pointLinks was taken in the same order as Point, so index p pairs
                            // each point with its own saved links.
                            for (int p = 0; p < cluster.Point.Count; p++)
                                (cluster.Point[p].ImageLink, cluster.Point[p].HyperLink) = pointLinks[p];
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {
            IVE_Main.manager.CopyFrom(safeCopyIveSceneManager);
            Directory.Delete(tmpDir.FullName, true);
            UIManager.HideWindow<MessageController>();
            // Concatenating el adds its XML text, or nothing when el is null.
            var error = "Errore durante l'export del Data Package " + ExportDestinationDir + System.Environment.NewLine + el;
            Engine.Message(error);
            UnityEngine.Debug.LogError(error);
            yield break;
        }
        // Il file xml deve avere lo stesso nome della cartella
        IVE_Main.manager.SaveAs(Path.Combine(tmpDir.FullName, Path.GetFileName(IVE_Main.IveSceneManager)));
        // Restores the live manager so the open scene keeps its original paths.
        IVE_Main.manager.CopyFrom(safeCopyIveSceneManager);
        // Whatever already holds the destination name, folder or file, is removed, because
        // Directory.Move fails when the target exists.
        if (Directory.Exists(ExportDestinationDir))
        {
            Directory.Delete(ExportDestinationDir, true);
        }
        if (File.Exists(ExportDestinationDir))
        {
            File.Delete(ExportDestinationDir);
        }
        Directory.Move(tmpDir.FullName, ExportDestinationDir);
        // The archive is written next to the folder as a .zip and renamed to the package extension
        // by FinalizeExport.
        LightBuzz.Archiver.Archiver.Compress(ExportDestinationDir, ExportDestinationDir + ".zip", true);
        FinalizeExport();
    }

    /// <summary>
    /// Moves the .zip to the package name and deletes the staging folder. If the target package is
    /// locked, the user decides: Yes calls this method again, and it asks again while the lock
    /// persists; No cancels.
    /// </summary>
    private void FinalizeExport()
    {
        var targetFile = ExportDestinationDir + PackageExtension;
        if (IsFileLocked(targetFile))
        {
            DialogResult button = WindowsMessageBox.Request("Il file " + System.Environment.NewLine + targetFile + System.Environment.NewLine + "e' attualmente in uso." + System.Environment.NewLine + "Rilasciare il file e poi premere SI per continuare o premere NO per abbandonare l'operazione di export.", "Richiesta");
            ReleaseLockedFile(button);
            return;
        }
        if (File.Exists(targetFile))
        {
            // File.Move with two arguments throws if the target exists, so an old package is
            // deleted first.
            File.Delete(targetFile);
        }
        File.Move(ExportDestinationDir + ".zip", targetFile);
        // After the move, only the package file remains in the destination.
        Directory.Delete(ExportDestinationDir, true);
        UIManager.HideWindow<MessageController>();
        Engine.Message("Esportato il Data Package: " + System.Environment.NewLine + targetFile);
    }

    /// <summary>
    /// A file counts as locked when it cannot be opened for reading with no sharing. A missing file
    /// is not locked. Only IOException is caught, so other failures, such as denied access,
    /// propagate to the caller.
    /// </summary>
    protected bool IsFileLocked(string file)
    {
        if (!File.Exists(file))
        {
            return false;
        }
        FileInfo info = new FileInfo(file);
        try
        {
            using (FileStream stream = info.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            return true;
        }
        return false;
    }

    private void ReleaseLockedFile(DialogResult button)
    {
        if (button == DialogResult.Yes)
        {
            FinalizeExport();
        }
        else
        {
            // On No the staging folder is deleted and the operation ends with a cancel message.
            Directory.Delete(ExportDestinationDir, true);
            UIManager.HideWindow<MessageController>();
            Engine.Message("Operazione di export annullata.");
        }
    }

    /// <summary>
    /// Returns root/name and creates it if absent; the overload below does the same for two plain
    /// path strings.
    /// </summary>
    private string GetDirectory(DirectoryInfo root, string name)
    {
        string directoryPath = Path.Combine(root.FullName, name);
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        return directoryPath;
    }

    private string GetDirectory(string a, string b)
    {
        string directoryPath = Path.Combine(a, b);
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        return directoryPath;
    }

    /// <summary>
    /// The first copy to a destination wins. Two sources with the same file name, such as two a.png
    /// files from different folders, share one package file holding the first one's content.
    /// </summary>
    private void CopyIfNotExists(string source, string destination)
    {
        if (!File.Exists(destination))
        {
            File.Copy(source, destination);
        }
    }

    /// <summary>
    /// Copies an item's resources into the matching Database subfolder under root and sets the
    /// element's path attribute to the package-relative path. A type that no case handles gets an
    /// empty path attribute, since xmlPath stays empty.
    /// </summary>
    private void CopyItem(Item item, ref XElement itemElement, DirectoryInfo root)
    {
        string dbPath = GetDirectory(root, "Database");
        string xmlPath = "";
        switch (item.type)
        {
            case ItemType.BOOK:
                // GetPath resolves the item's file path and stores it back on the item, so later
                // steps use the resolved path.
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                // A book Atlas.xml goes to Database/Book/Atlas/Atlas.xml, with its pages in that
                // same folder.
                xmlPath = Path.Combine("Database", "Book", Path.GetFileNameWithoutExtension(item.path), Path.GetFileName(item.path));
                dbPath = GetDirectory(dbPath, "Book"); // Creo Database/Book
                dbPath = GetDirectory(dbPath, Path.GetFileNameWithoutExtension(item.path));  // Creo Database/Book/Name
                XElement xelemBook = Engine.xml.LoadXML(item.path);
                if (xelemBook != null)
                {
                    // Each page is found as written or, failing that, relative to the item's
                    // directory, and copied into the book folder. Its value then becomes the bare
                    // file name, whether or not the file was found.
                    var pages = xelemBook.Element("pages").Elements();
                    // copio le pagine dentro a Database/Book/Name
                    foreach (var page in pages)
                    {
                        string pagePath = Path.Combine(dbPath, Path.GetFileName(page.Value));
                        if (!File.Exists(pagePath))
                        {
                            if (File.Exists(page.Value))
                            {
                                File.Copy(page.Value, pagePath);
                            }
                            else
                            {
                                // Controllo se provengo da Database/Book
                                var p = Path.Combine(item.GetDirectory(), page.Value);
                                if (File.Exists(p))
                                {
                                    File.Copy(p, pagePath);
                                }
                            }
                            page.Value = Path.GetFileName(page.Value);
                        }
                        else
                        {
                            page.Value = Path.GetFileName(page.Value);
                        }
                    }
                }
                // salvo il mio XML della serie in Database/Book/Name
                // che questa volta va fatto senza XElement.save o si ottiene il file con la w minuscola
                // causa di errori nel loader per il formato delle immagini
                string outPath = Path.Combine(dbPath, Path.GetFileName(item.path));
                var xdoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
                xdoc.Add(xelemBook);
                xdoc.Save(outPath);
                break;
            case ItemType.VIDEO:
            case ItemType.NDI:
            // Streams and URLs are kept as given; no file is copied.
            case ItemType.URL:
                // copio semplicemente l'url
                xmlPath = item.path;
                break;
            case ItemType.IMAGE:
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                xmlPath = Path.Combine("Database", "Image", Path.GetFileName(item.path));
                dbPath = GetDirectory(dbPath, "Image");
                outPath = Path.Combine(dbPath, Path.GetFileName(item.path));
                // Images are copied flat into Database/Image, so images with the same name from
                // different folders collide.
                CopyIfNotExists(item.path, outPath);
                break;
            case ItemType.MOVIE:
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                xmlPath = Path.Combine("Database", "Movie", Path.GetFileName(item.path));
                dbPath = GetDirectory(dbPath, "Movie");
                outPath = Path.Combine(dbPath, Path.GetFileName(item.path));
                CopyIfNotExists(item.path, outPath);
                break;
            case ItemType.DATABASE:
                // e' sempre una cartella
                dbPath += "\\Object";
                item.path = IVE_Main.IVE_Loader.GetPath(item);
                xmlPath = Path.Combine("Database\\Object", item.GetDirectoryName(), Path.GetFileName(item.path));
                dbPath = GetDirectory(dbPath, item.GetDirectoryName()); // Creo Database/Object/NameDir
                DirectoryInfo myDir = new DirectoryInfo(item.GetDirectory());
                // Copio tutte le risorse
                foreach (var dir in myDir.GetDirectories()) // Cartelle di risorse
                {
                    IVE_Main.CopyDirectory(dir.FullName, Path.Combine(dbPath, dir.Name), true);
                }
                // Copies every file sharing the item's base name: for Chair.obj this matches
                // Chair.obj, Chair.mtl and any other Chair.* file.
                foreach (var file in myDir.GetFiles(Path.GetFileNameWithoutExtension(item.path) + ".*")) // File di risorse
                {
                    outPath = Path.Combine(dbPath, file.Name);
                    CopyIfNotExists(file.FullName, outPath);
                }
                break;
        }
        // SetAttributeValue with an empty string keeps the attribute; only null would remove it.
        itemElement.SetAttributeValue("path", xmlPath);
    }

    /// <summary>
    /// Copies the performer's movie into Database/Movie. On an event element it sets moviePath; on
    /// a performer element it sets path on the movie child. For any other element name the file is
    /// copied but the XML stays unchanged.
    /// </summary>
    private void PerformerMovie(PerformerSettings performer, ref XElement itemElement, DirectoryInfo root)
    {
        string xmlPath = Path.Combine("Database", "Movie");
        string src = IVE_Main.IVE_Loader.GetPath(performer.moviePath);
        string fileName = Path.GetFileName(src);
        string outPath = Path.Combine(GetDirectory(root, xmlPath), fileName);
        CopyIfNotExists(src, outPath);
        if (itemElement.Name == "event")
        {
            itemElement.SetAttributeValue("moviePath", Path.Combine(xmlPath, fileName));
        }
        else if (itemElement.Name == "performer")
        {
            itemElement.Element("movie").SetAttributeValue("path", Path.Combine(xmlPath, fileName));
        }
    }

    /// <summary>
    /// Copies a file into Database/dirName under rootDir unless it is already there, and returns
    /// the relative path for the XML. For example, song.wav with Audio gives
    /// Database\Audio\song.wav.
    /// </summary>
    private string CopyToDB(DirectoryInfo rootDir, string file, string dirName) 
    {
        string fileName = Path.GetFileName(file);
        string dbPath = Path.Combine("Database", dirName);
        string path = Path.Combine(GetDirectory(rootDir, dbPath), fileName);
        CopyIfNotExists(file, path);
        return Path.Combine(dbPath, fileName);
    }
}
