/*
 * Keeps an environment file as an XML tree and as the Scene objects built from it, and holds the
 * index of the scene being shown. Load reads the tree and builds each scene with its items,
 * carousels, views, splines, timelines, loudness entries and voice grammar. Init then binds
 * splines and timelines and shows the first scene. The editing methods change the Scene objects
 * and the matching elements of rootElement together, so Save can write the tree straight back. The
 * subclass supplies scene and view switching and reading performer events, and the static actions
 * tell listeners about scene and view changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// The environment file and the scenes built from it. rootElement is the file as loaded; the
    /// editors change it and call Save, which writes it back. Paths in the file are relative to its
    /// folder (GetFullPath).
    /// </summary>
    [Serializable]
    public abstract class ManagerBase
    {
        /// <summary>
        /// Root element name, used for files written by SaveDefault and for the empty tree left by
        /// Unload.
        /// </summary>
        public const string RootName = "IveSceneManager";

        /// <summary>
        /// Scenes in file order; currentScene indexes this list.
        /// </summary>
        public List<Scene> Scenes = new List<Scene>();
        /// <summary>
        /// -1 means no scene is shown; GetCurrentScene returns null for this or any other index
        /// outside the list.
        /// </summary>
        public int currentScene = -1;
        /// <summary>
        /// Empty until a file loads; while empty, Save does nothing and GetFullPath resolves
        /// against IVE_Main.IveSceneManager.
        /// </summary>
        public string xmlFile = "";
        /// <summary>
        /// Folder of the voice command files, one for each scene (sceneId.xml), named by the
        /// VoiceCommand element of the file.
        /// </summary>
        public string voiceDir = "";
        /// <summary>
        /// Both the editors' edits and Save work on this tree, so changes made only to the Scene
        /// objects are not written unless the matching element is also changed.
        /// </summary>
        public XElement rootElement = new XElement(RootName);

        public Scene CurrentScene => GetCurrentScene();

        /// <summary>
        /// Called with the scene being left, before the scene changes.
        /// </summary>
        public static Action<Scene> BeforeSceneChanges;
        /// <summary>
        /// Static, so listeners are shared by every manager instance.
        /// </summary>
        public static Action<Scene> OnSceneChanged;
        public static Action<View> OnSetView;

        public abstract Scene SetScene(int s);
        public abstract View SetView(int v, bool carouselAttach = true);
        /// <summary>
        /// Passed by ref so the subclass can fill in the event or replace it with another object.
        /// </summary>
        protected abstract void LoadPerformerEvent(XElement elemento, ref Event _event);

        #region Load / Save

        /// <summary>
        /// Loads the scenes of the environment file. A file that cannot be read leaves no scene and
        /// no file to save to, and the error is shown.
        /// </summary>
        public virtual void Load(string file)
        {
            // Destroys the scenes of any earlier file first, so a failed load also leaves the
            // manager empty.
            Unload();

            var root = Engine.xml.LoadXML(file, false);
            if (root == null)
            {
                Engine.ShowError($"Non riesco a leggere il file {file}{System.Environment.NewLine}{Engine.xml.Error}");
                return;
            }
            rootElement = root;
            xmlFile = file;

            var voice = rootElement.Element("VoiceCommand");
            // The element's text is trimmed and resolved against the environment file's folder; a
            // missing or blank element leaves voiceDir empty, which turns off voice files for
            // every scene.
            voiceDir = voice != null && voice.Value.Trim().Length > 0 ? GetFullPath(voice.Value.Trim()) : "";
            if (voiceDir.Length > 0 && !Directory.Exists(voiceDir))
            {
                Directory.CreateDirectory(voiceDir);
            }

            // Only direct scene children of the root are read, in file order, which fixes the
            // scene indices.
            foreach (var sceneElement in rootElement.Elements("scene"))
            {
                Scenes.Add(LoadScene(sceneElement));
            }
        }

        private Scene LoadScene(XElement sceneElement)
        {
            // A scene without an id gets an empty id; its config folder is created at once.
            var scene = new Scene((string)sceneElement.Attribute("id") ?? "");
            IVE_Main.CreateSceneConfigDir(scene.id);

            scene.environment.SetFromElement(sceneElement.Element("environment"));

            // Each section is optional; a missing section leaves that list of the scene empty.
            var elements = sceneElement.Element("object3d");
            if (elements != null)
            {
                foreach (var e in elements.Elements("item"))
                {
                    scene.object3dList.Add(new Item(e, ParentType.OBJECT3D));
                }
            }

            elements = sceneElement.Element("Carousels");
            if (elements != null)
            {
                foreach (var e in elements.Elements("carousel"))
                {
                    var carousel = new Carousel(e);
                    // Each carousel is placed under the scene's Carousels transform as it is read.
                    carousel.Init(scene.Carousels.transform);
                    scene.carouselList.Add(carousel);
                }
            }

            elements = sceneElement.Element("Views");
            if (elements != null)
            {
                foreach (var e in elements.Elements("view"))
                {
                    var view = new View((string)e.Attribute("id") ?? "", scene.Views.transform);
                    view.SetFromElement(e);
                    scene.viewList.Add(view);
                }
            }

            elements = sceneElement.Element("Splines");
            if (elements != null)
            {
                foreach (var e in elements.Elements("spline"))
                {
                    scene.Splines.Add(LoadSpline(e));
                }
            }

            elements = sceneElement.Element("Timelines");
            if (elements != null)
            {
                foreach (var e in elements.Elements("timeline"))
                {
                    scene.Timelines.Add(LoadTimeline(e, scene));
                }
            }

            elements = sceneElement.Element("Loudness");
            if (elements != null)
            {
                // Overall gain defaults to 0 when the attribute is absent.
                scene.OverallGain = SettingManager.ConvertToFloat((string)elements.Attribute("overallGain") ?? "0");
                foreach (var e in elements.Elements("media"))
                {
                    scene.LoudnessContainer.Add(new LoudnessContainer(e));
                }
            }

            // With a voice folder, each scene gets a grammar: the file sceneId.xml is loaded if
            // present, otherwise a new one is created at that path.
            if (voiceDir.Length > 0)
            {
                var voiceFile = Path.Combine(voiceDir, scene.id + ".xml");
                if (File.Exists(voiceFile))
                {
                    scene.voiceRootElement = Engine.xml.LoadXML(voiceFile, false);
                }
                else
                {
                    scene.CreateVoiceFile(voiceFile);
                }
            }
            return scene;
        }

        /// <summary>
        /// Builds a spline from its element; missing attributes give defaults, such as one lap, not
        /// closed, and zero duration.
        /// </summary>
        private Spline LoadSpline(XElement e)
        {
            var spline = new Spline
            {
                id = (string)e.Attribute("id") ?? "",
                item = (string)e.Attribute("item") ?? "",
                duration = SettingManager.ConvertToFloat((string)e.Attribute("time") ?? "0"),
                closed = SettingManager.ConvertToBool((string)e.Attribute("loop") ?? "false"),
                laps = SettingManager.ConvertToInt((string)e.Attribute("laps") ?? "1"),
            };
            // When a mode or speed text does not match an enum name, TryParse leaves that field at
            // the enum's default value.
            Enum.TryParse((string)e.Attribute("mode") ?? "", true, out spline.splineMode);
            Enum.TryParse((string)e.Attribute("speed") ?? "", true, out spline.speed);

            var lookAt = e.Element("lookAt");
            if (lookAt != null)
            {
                Enum.TryParse((string)lookAt.Attribute("mode") ?? "", true, out spline.lookAtMode);
                spline.lookAtSpline = (string)lookAt.Attribute("spline") ?? "";
                spline.lookAtObject = (string)lookAt.Attribute("object") ?? "";
                // When both attributes are present, point wins over offset.
                var point = lookAt.Attribute("point") ?? lookAt.Attribute("offset");
                if (point != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", point.Value);
                    // A vector with fewer than three numbers is ignored and the earlier
                    // lookAtPoint stays.
                    if (v.Length >= 3) spline.lookAtPoint = new Vector3(v[0], v[1], v[2]);
                }
            }

            var path = e.Element("path");
            if (path != null)
            {
                Enum.TryParse((string)path.Attribute("type") ?? "", true, out spline.pathType);
                var center = path.Attribute("center");
                if (center != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", center.Value);
                    if (v.Length >= 3) spline.pathCenter = new Vector3(v[0], v[1], v[2]);
                }
                var radius = path.Attribute("radius");
                if (radius != null) spline.pathRadius = SettingManager.ConvertToFloat(radius.Value);
                // Points keep their file order, since the spline runs through them in list order.
                foreach (var p in path.Elements("point"))
                {
                    var place = new Place();
                    LoadPosRotScale(p, ref place);
                    spline.Points.Add(place);
                }
                // UpdateCircle runs only after the type, center, radius and points have all been
                // read, so it sees the final values.
                if (spline.pathType == SplinePath.Circle)
                {
                    spline.UpdateCircle();
                }
            }
            return spline;
        }

        /// <summary>
        /// Builds a timeline with its tracks and their events in file order.
        /// </summary>
        private Timeline LoadTimeline(XElement e, Scene scene)
        {
            var timeline = new Timeline((string)e.Attribute("id") ?? "", scene);
            foreach (var trackElement in e.Elements("track"))
            {
                var track = new Track { Item = (string)trackElement.Attribute("item") ?? "" };
                Enum.TryParse((string)trackElement.Attribute("type") ?? "", true, out track.Type);
                // The overlay track object must exist before its events load, because LoadOverlay
                // links each overlay to track.TrackOverlay.
                if (track.Type == TrackType.Overlay)
                {
                    track.TrackOverlay = new OverlayTrack();
                    track.TrackOverlay.SetZIndex(SettingManager.ConvertToInt((string)trackElement.Attribute("zIndex") ?? "0"));
                }
                foreach (var eventElement in trackElement.Elements("event"))
                {
                    var evt = LoadEvent(eventElement, track);
                    // The index is the count before the add, so the events of a track are numbered
                    // 0, 1, 2 in file order.
                    evt.EventIndex = track.Events.Count;
                    track.Events.Add(evt);
                }
                timeline.Tracks.Add(track);
            }
            return timeline;
        }

        /// <summary>
        /// Reads an event element as Event.GetElement writes it.
        /// </summary>
        private Event LoadEvent(XElement e, Track track)
        {
            var evt = new Event { Track = track, TrackItem = track.Item };
            Enum.TryParse((string)e.Attribute("type") ?? "", true, out evt.Type);
            evt.StartTime = SettingManager.ConvertToFloat((string)e.Attribute("start_time") ?? "0");
            evt.EndTime = SettingManager.ConvertToFloat((string)e.Attribute("end_time") ?? "0");
            // Duration is derived, not read: start_time 2.5 and end_time 7 give 4.5.
            evt.Duration = evt.EndTime - evt.StartTime;
            evt.Component = (string)e.Attribute("component") ?? "";
            evt.Field = (string)e.Attribute("field") ?? "";
            evt.Value = (string)e.Attribute("value") ?? "";
            evt.Format.CanBeEdited = SettingManager.ConvertToBool((string)e.Attribute("editInFormat") ?? "false");

            // Only the part of the event that matches its type is filled in; other types keep just
            // the common fields read above.
            switch (evt.Type)
            {
                case EventType.MoviePlay:
                    evt.Movie.IsEvent = true;
                    evt.Movie.SetFromElement(e);
                    break;
                case EventType.ImageApply:
                    evt.Image.IsEvent = true;
                    evt.Image.SetFromElement(e);
                    break;
                case EventType.SlideSet:
                    evt.SlideSetEvent.FilePaths = e.Elements("image").Select(x => x.Value).ToList();
                    Enum.TryParse((string)e.Attribute("layout") ?? "", true, out evt.SlideSetEvent.Layout);
                    evt.SlideSetEvent.Image.SetFromElement(e);
                    break;
                case EventType.GoToPage:
                    var page = (string)e.Attribute("page") ?? "";
                    // A page text is treated as an ordinal only when it parses as an enum name and
                    // is not a number. Enum.TryParse also accepts numeric text, so without the int
                    // check "3" would count as an ordinal. "3" gives PageToggle false and
                    // PageNumber 3.
                    evt.SlideEvent.PageToggle = Enum.TryParse(page, true, out evt.SlideEvent.OrdinalPage) && !int.TryParse(page, out _);
                    if (!evt.SlideEvent.PageToggle)
                    {
                        evt.SlideEvent.PageNumber = SettingManager.ConvertToInt(page);
                    }
                    break;
                case EventType.PlayPages:
                    Enum.TryParse((string)e.Attribute("direction") ?? "", true, out evt.SlideEvent.PlayDirection);
                    evt.SlideEvent.TimeBetweenPages = SettingManager.ConvertToFloat((string)e.Attribute("timeBetweenPages") ?? "0");
                    break;
                case EventType.Performer:
                    // The subclass reads performer events.
                    LoadPerformerEvent(e, ref evt);
                    break;
                case EventType.ChartAnimation:
                    evt.StandParameters.SetFromElement(e);
                    break;
                case EventType.Overlay:
                    evt.Overlay = LoadOverlay(e, track.TrackOverlay);
                    break;
            }
            return evt;
        }

        /// <summary>
        /// Builds an overlay from its element; each sub-element is optional and missing attributes
        /// get defaults such as font size 60, 40 spaces and left alignment.
        /// </summary>
        private Overlay LoadOverlay(XElement e, OverlayTrack track)
        {
            var overlay = new Overlay { Track = track };
            overlay.Loop = SettingManager.ConvertToBool((string)e.Attribute("loop") ?? "false");
            overlay.HideOnEnd = SettingManager.ConvertToBool((string)e.Attribute("hideOnEnd") ?? "false");
            var text = e.Element("OverlayText");
            if (text != null)
            {
                overlay.Text = (string)text.Attribute("text") ?? "";
                overlay.IsRss = SettingManager.ConvertToBool((string)text.Attribute("isRss") ?? "false");
                overlay.Scroll = SettingManager.ConvertToBool((string)text.Attribute("scroll") ?? "false");
                overlay.CenterOnBackground = SettingManager.ConvertToBool((string)text.Attribute("centerOnBackground") ?? "true");
                overlay.TextAlign = (string)text.Attribute("textAlign") ?? "Left";
                overlay.Spaces = SettingManager.ConvertToInt((string)text.Attribute("spaces") ?? "40");
                overlay.FontAsset = (string)text.Attribute("fontName") ?? "";
                overlay.FontSize = SettingManager.ConvertToFloat((string)text.Attribute("fontSize") ?? "60");
                overlay.FontStyle = (string)text.Attribute("unityFontStyleAndWeight") ?? "";
                overlay.LetterSpacing = SettingManager.ConvertToFloat((string)text.Attribute("letterSpacing") ?? "0");
                overlay.WordSpacing = SettingManager.ConvertToFloat((string)text.Attribute("wordSpacing") ?? "0");
                // Colors that are absent keep the overlay's existing value.
                overlay.Color = ReadColor(text, "color", overlay.Color);
                overlay.OutlineWidth = SettingManager.ConvertToFloat((string)text.Attribute("unityTextOutlineWidth") ?? "0");
                overlay.OutlineColor = ReadColor(text, "unityTextOutlineColor", overlay.OutlineColor);
                overlay.TextShadowColor = ReadColor(text, "textShadowColor", overlay.TextShadowColor);
                float[] v = (float[])Engine.setting.getValFromString("Vector", (string)text.Attribute("textShadowOffset") ?? "");
                // The shadow offset is set only when at least two numbers are read.
                if (v.Length >= 2) overlay.TextShadowOffset = new Vector2(v[0], v[1]);
                overlay.TextShadowBlurRadius = SettingManager.ConvertToFloat((string)text.Attribute("textShadowBlurRadius") ?? "0");
            }
            var fade = e.Element("OverlayFade");
            if (fade != null)
            {
                Enum.TryParse((string)fade.Attribute("fadeElements") ?? "", true, out overlay.FadeElements);
                overlay.FadeInTime = SettingManager.ConvertToFloat((string)fade.Attribute("fadeInTime") ?? "0");
                overlay.FadeOutTime = SettingManager.ConvertToFloat((string)fade.Attribute("fadeOutTime") ?? "0");
            }
            var rss = e.Element("OverlayRss");
            if (rss != null)
            {
                // RSS defaults: time format HH:mm, showAll false, one entry shown.
                overlay.Rss = new OverlayRss((string)rss.Attribute("url") ?? "", (string)rss.Attribute("dateFormat") ?? "HH:mm",
                    SettingManager.ConvertToBool((string)rss.Attribute("showAll") ?? "false"),
                    SettingManager.ConvertToInt((string)rss.Attribute("showNumbers") ?? "1"));
            }
            return overlay;
        }

        /// <summary>
        /// Returns value unchanged when the attribute is absent; otherwise it parses the text
        /// through the ColorPicker setting type.
        /// </summary>
        private static Color ReadColor(XElement e, string name, Color value)
        {
            var attribute = e.Attribute(name);
            return attribute == null ? value : (Color)Engine.setting.getValFromString("ColorPicker", attribute.Value);
        }

        /// <summary>
        /// Reads the position, rotation and scale attributes of an element into place.
        /// </summary>
        public void LoadPosRotScale(XElement element, ref Place place)
        {
            // A null place is replaced with a new one; because place is passed by ref, the caller
            // gets it.
            if (place == null)
            {
                place = new Place();
            }
            place.SetFromElement(element);
        }

        /// <summary>
        /// Writes the environment file as it stands in rootElement.
        /// </summary>
        public void Save()
        {
            // Does nothing when no file is loaded, so a failed Load cannot write an empty tree.
            if (string.IsNullOrEmpty(xmlFile))
            {
                return;
            }
            rootElement.Save(xmlFile);
        }

        /// <summary>
        /// Writes a copy of the environment file under another name; the manager keeps its own file.
        /// The copy's chart tables are named in the copy's config folder (NAME_Config).
        /// </summary>
        public void SaveAs(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            // The copy is deep, so renaming the table paths does not touch rootElement.
            var copy = new XElement(rootElement);
            var configDir = Path.GetFileNameWithoutExtension(xmlFile) + "_Config";
            // For example, with xmlFile Museum.xml and file Copy.xml, the table value
            // Museum_Config/sales.csv becomes Copy_Config/sales.csv. Values that do not start with
            // the old prefix stay as they are.
            foreach (var table in copy.Elements("scene").Elements("chart").Elements("DataTable").Where(x => x.Value.StartsWith(configDir)))
            {
                table.Value = Path.GetFileNameWithoutExtension(file) + "_Config" + table.Value.Substring(configDir.Length);
            }
            copy.Save(file);
        }

        /// <summary>
        /// Writes a new environment file with one empty scene and its first view.
        /// </summary>
        public void SaveDefault(string file)
        {
            // The new file has the scene Scene_1 and its view Scene_1_1, with the camera at (0, 1,
            // -10). The VoiceCommand text gives Load a voice folder of that name next to the file.
            var sceneId = "Scene_1";
            var view = new View { id = sceneId + "_1" };
            view.camera.pos = new Vector3(0, 1, -10);
            var root = new XElement(RootName,
                new XElement("VoiceCommand", "VoiceCommand"),
                NewSceneElement(sceneId, view));
            root.Save(file);
        }

        /// <summary>
        /// Builds a scene element with empty sections and one view. Loudness is left out, and Load
        /// treats any missing section as empty.
        /// </summary>
        private static XElement NewSceneElement(string id, View view)
        {
            return new XElement("scene", new XAttribute("id", id),
                new XElement("object3d"),
                new XElement("Carousels"),
                new XElement("Views", view.GetElement()),
                new XElement("Timelines"),
                new XElement("Splines"));
        }

        /// <summary>
        /// A file is an environment when it can be read and holds at least one scene.
        /// </summary>
        public bool IsValidEnvironment(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return false;
            }
            // A file that cannot be parsed counts as invalid, not as an error.
            try
            {
                return XElement.Load(file).Elements("scene").Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the file, its XML (as a copy) and the scenes of another manager.
        /// </summary>
        public void CopyFrom(ManagerBase other)
        {
            xmlFile = other.xmlFile;
            voiceDir = other.voiceDir;
            // rootElement is deep-copied, so edits to the two trees stay separate. The scene list
            // is new but holds the same Scene objects as the other manager.
            rootElement = new XElement(other.rootElement);
            Scenes = new List<Scene>(other.Scenes);
            currentScene = other.currentScene;
        }

        /// <summary>
        /// Removes the scenes and their objects.
        /// </summary>
        public virtual void Unload()
        {
            // Listeners hear about the scene being left before it is cleared and destroyed.
            if (currentScene >= 0 && currentScene < Scenes.Count)
            {
                BeforeSceneChanges?.Invoke(Scenes[currentScene]);
            }
            foreach (var scene in Scenes)
            {
                scene.Clear();
                if (scene.Go != null)
                {
                    // DestroyImmediate removes the objects at once, not at the end of the frame,
                    // so a Load that follows does not find them.
                    UnityEngine.Object.DestroyImmediate(scene.Go);
                }
            }
            Scenes.Clear();
            currentScene = -1;
            xmlFile = "";
            voiceDir = "";
            // The fields are reset to the state of a new manager, so Save does nothing until
            // another file loads.
            rootElement = new XElement(RootName);
        }

        /// <summary>
        /// After the items and the charts are loaded: binds the splines and timelines of every scene
        /// to their objects, each scene the current one while its own are bound (the timeline's
        /// reset and the performer look it up), and shows the first scene.
        /// </summary>
        public void Init()
        {
            foreach (var scene in Scenes)
            {
                // Each scene is made current in turn so code that looks up the current scene
                // during Init sees the scene being bound.
                currentScene = Scenes.IndexOf(scene);
                foreach (var spline in scene.Splines)
                {
                    spline.Init(scene);
                }
                // Timelines are bound only when a timeline instance exists; otherwise they stay
                // unbound.
                if (IVE_Timeline.Instance != null)
                {
                    foreach (var timeline in scene.Timelines)
                    {
                        timeline.Init(scene);
                    }
                }
            }
            // Cleared so that no scene counts as current when SetScene(0) runs.
            currentScene = -1;
            SetScene(0);
        }

        /// <summary>
        /// Hides every scene, as the book editor does to show its grey environment.
        /// </summary>
        public void Disable()
        {
            foreach (var scene in Scenes)
            {
                if (scene.Go != null)
                {
                    scene.Go.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hides every scene and attaches its detached carousel items, before another scene is shown.
        /// </summary>
        public void ResetScenes()
        {
            foreach (var scene in Scenes)
            {
                if (scene.Go != null)
                {
                    scene.Go.SetActive(false);
                }
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// The full path of a path relative to the environment file's folder; a rooted path is
        /// only normalised.
        /// </summary>
        public string GetFullPath(string path)
        {
            // For example, with xmlFile D:\shows\env.xml, media\a.mp4 gives D:\shows\media\a.mp4
            // and ..\x gives D:\x; an empty path gives "".
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            if (Path.IsPathRooted(path))
            {
                return Path.GetFullPath(path);
            }
            // With no file loaded, paths resolve against IVE_Main.IveSceneManager; with neither,
            // against the process's working folder.
            var file = string.IsNullOrEmpty(xmlFile) ? IVE_Main.IveSceneManager : xmlFile;
            var dir = string.IsNullOrEmpty(file) ? "" : Path.GetDirectoryName(Path.GetFullPath(file));
            return Path.GetFullPath(Path.Combine(dir, path));
        }

        #endregion

        #region Scenes

        public List<Scene> GetScenes() => Scenes;

        public Scene GetCurrentScene()
        {
            if (currentScene < 0 || currentScene >= Scenes.Count)
            {
                return null;
            }
            return Scenes[currentScene];
        }

        public Scene GetSceneById(string id) => Scenes.Find(x => x.id == id);

        public int GetSceneIndexById(string id) => Scenes.FindIndex(x => x.id == id);

        public Scene SetScene(string id)
        {
            var index = GetSceneIndexById(id);
            return index < 0 ? null : SetScene(index);
        }

        /// <summary>
        /// The index is not checked here; the range is left to the subclass's SetScene.
        /// </summary>
        public Scene NextScene() => SetScene(currentScene + 1);

        public Scene PreviousScene() => SetScene(currentScene - 1);

        public Scene SwitchScene() => NextScene();

        /// <summary>
        /// Adds an empty scene, with a first view from the main camera, at the end of the file.
        /// </summary>
        public Scene AddScene(string name)
        {
            // The scene is added to the list and to the file together, so the new scene element
            // becomes the last one under the root.
            var scene = new Scene(name);
            var view = new View(scene.ViewDefaultName(), scene.Views.transform);
            if (Camera.main != null)
            {
                // The first view takes the main camera's settings when there is a main camera;
                // otherwise it keeps the View defaults.
                view.camera.SetFrom(Camera.main);
            }
            scene.viewList.Add(view);
            Scenes.Add(scene);
            rootElement.Add(NewSceneElement(name, view));
            IVE_Main.CreateSceneConfigDir(name);
            return scene;
        }

        public void RemoveScene(string id)
        {
            var index = GetSceneIndexById(id);
            if (index < 0)
            {
                return;
            }
            var scene = Scenes[index];
            // Listeners are told only when the shown scene is removed.
            if (index == currentScene)
            {
                BeforeSceneChanges?.Invoke(scene);
            }
            scene.Clear();
            if (scene.Go != null)
            {
                UnityEngine.Object.DestroyImmediate(scene.Go);
            }
            Scenes.RemoveAt(index);
            // The first scene element with this id is removed from the file.
            GetSceneElement(id)?.Remove();
            if (index == currentScene)
            {
                // After the shown scene is removed, the new first scene is shown.
                currentScene = -1;
                SetScene(0);
            }
            else if (index < currentScene)
            {
                // Keeps the index on the same scene: with scene 3 shown, removing scene 1 makes it
                // scene 2.
                currentScene--;
            }
        }

        public void SetSceneName(string id, string newId)
        {
            var scene = GetSceneById(id);
            if (scene == null)
            {
                return;
            }
            scene.id = newId;
            if (scene.Go != null)
            {
                scene.Go.name = newId;
            }
            // The element is found by the old id, passed in as id, because scene.id has already
            // changed.
            GetSceneElement(id)?.SetAttributeValue("id", newId);
        }

        #endregion

        #region Views

        public View GetCurrentView()
        {
            var scene = GetCurrentScene();
            if (scene == null || scene.currentView < 0 || scene.currentView >= scene.viewList.Count)
            {
                return null;
            }
            return scene.viewList[scene.currentView];
        }

        public View SetView(string id)
        {
            var scene = GetCurrentScene();
            // Only views of the current scene are searched; with no scene, null is returned.
            var index = scene == null ? -1 : scene.viewList.FindIndex(x => x.id == id);
            return index < 0 ? null : SetView(index);
        }

        public View NextView()
        {
            var scene = GetCurrentScene();
            return scene == null ? null : SetView(scene.currentView + 1);
        }

        public View PreviousView()
        {
            var scene = GetCurrentScene();
            return scene == null ? null : SetView(scene.currentView - 1);
        }

        public View SwitchView() => NextView();

        /// <summary>
        /// The view is added to the file only when the scene element has a Views section.
        /// </summary>
        public void AddView(Scene scene, View view)
        {
            scene.viewList.Add(view);
            var views = GetSceneElement(scene.id)?.Element("Views");
            views?.Add(view.GetElement());
        }

        /// <summary>
        /// Moves the view to the first place, in the list and in the file.
        /// </summary>
        public void SetAsFirstView(Scene scene, string viewId)
        {
            var index = scene.viewList.FindIndex(x => x.id == viewId);
            // Returns when the view is missing (-1) or already first (0).
            if (index <= 0)
            {
                return;
            }
            var view = scene.viewList[index];
            scene.viewList.RemoveAt(index);
            scene.viewList.Insert(0, view);
            var element = GetViewElement(scene.id, viewId);
            var views = element?.Parent;
            // The file is changed only when the view element is found, so the list and the file
            // can differ for a view written nowhere.
            if (views != null)
            {
                element.Remove();
                views.AddFirst(element);
            }
        }

        #endregion

        #region Carousels

        public Carousel GetCurrentCarousel() => GetCurrentScene()?.GetCurrentCarousel();

        public InfiniteWheel.Carousel GetCurrentWheelCarousel() => GetCurrentScene()?.GetCurrentWheelCarousel();

        public Carousel GetCarouselById(string sceneId, string carouselId)
        {
            return GetSceneById(sceneId)?.carouselList.Find(x => x.id == carouselId);
        }

        #endregion

        #region Animations and activables

        /// <summary>
        /// Collects the animator managers on the item and its active children, skipping ones the
        /// scene already has.
        /// </summary>
        public void AddAnimation(Scene scene, Item item)
        {
            if (item.go == null)
            {
                return;
            }
            foreach (var animator in item.go.GetComponentsInChildren<IVE_AnimatorManager>())
            {
                if (!scene.animationList.Contains(animator))
                {
                    scene.animationList.Add(animator);
                }
            }
        }

        public void RemoveAnimation(Scene scene, Item item)
        {
            // Also drops animators that Unity has destroyed. IsChildOf is true for the item's own
            // transform, so animators on the item itself are removed too.
            scene.animationList.RemoveAll(x => x == null || (item.go != null && x.transform.IsChildOf(item.go.transform)));
        }

        public void AddActivable(Scene scene, Item item)
        {
            // Each game object gets at most one activable.
            if (item.go != null && !scene.activableList.Exists(x => x.g == item.go))
            {
                scene.activableList.Add(new IVE_Activate(item.go));
            }
        }

        public void RemoveActivable(Scene scene, Item item)
        {
            // Entries are matched by game object; when the item has no object, entries with no
            // object are removed.
            scene.activableList.RemoveAll(x => x.g == item.go);
        }

        #endregion

        #region Voice commands

        /// <summary>
        /// The voice command file of the current scene; "" when the file names no folder.
        /// </summary>
        public string GetCurrentVoiceCommandFile()
        {
            var scene = GetCurrentScene();
            if (scene == null || voiceDir.Length == 0)
            {
                return "";
            }
            return Path.Combine(voiceDir, scene.id + ".xml");
        }

        private XElement GetVoiceRule(string rule)
        {
            // Elements are matched by local name, so a grammar in an XML namespace is found as
            // well as one without.
            return GetCurrentScene()?.voiceRootElement?.Descendants()
                .FirstOrDefault(x => x.Name.LocalName == "rule" && (string)x.Attribute("id") == rule);
        }

        /// <summary>
        /// Adds a phrase to the list of the rule in the current scene's grammar.
        /// </summary>
        public void AddVoiceCommand(string rule, string value)
        {
            var ruleElement = GetVoiceRule(rule);
            if (ruleElement == null)
            {
                return;
            }
            // New elements use the rule's namespace, so they stay in the same namespace as the
            // grammar.
            var ns = ruleElement.Name.Namespace;
            // Only the first one-of under the rule is used; one is created if there is none.
            var list = ruleElement.Descendants().FirstOrDefault(x => x.Name.LocalName == "one-of");
            if (list == null)
            {
                list = new XElement(ns + "one-of");
                ruleElement.Add(list);
            }
            // A phrase already in the list, compared after trimming, is not added twice.
            if (!list.Elements().Any(x => x.Name.LocalName == "item" && x.Value.Trim() == value))
            {
                list.Add(new XElement(ns + "item", value));
            }
        }

        public void RenameVoiceCommand(string rule, string oldValue, string newValue)
        {
            var ruleElement = GetVoiceRule(rule);
            if (ruleElement == null)
            {
                return;
            }
            // Every matching item under the rule is renamed, including ones nested deeper than the
            // first list.
            foreach (var item in ruleElement.Descendants().Where(x => x.Name.LocalName == "item" && x.Value.Trim() == oldValue))
            {
                item.Value = newValue;
            }
        }

        /// <summary>
        /// Writes the current scene's grammar; with reload the recognizer reads it again.
        /// </summary>
        public void SaveVoiceCommandFile(bool reload = false)
        {
            var scene = GetCurrentScene();
            var file = GetCurrentVoiceCommandFile();
            // Nothing is written when there is no scene, no grammar or no voice folder.
            if (scene?.voiceRootElement == null || file.Length == 0)
            {
                return;
            }
            scene.voiceRootElement.Save(file);
            if (reload)
            {
                // The recognizer forgets the file before the grammar is built again, so the new
                // text is read.
                VoiceRecognition.Forget(file);
                IVE_Main.InitGrammar();
            }
        }

        #endregion

        #region Elements of the file

        public XElement GetSceneElement(string sceneId)
        {
            // Returns the first scene element with this id, or null.
            return rootElement.Elements("scene").FirstOrDefault(x => (string)x.Attribute("id") == sceneId);
        }

        public XElement GetCurrentSceneElement() => GetSceneElement(GetCurrentScene()?.id);

        private static XElement GetChild(XElement parent, string group, string name, string id)
        {
            // Null-safe through every step: a missing parent or group gives null. The first child
            // with a matching id wins.
            return parent?.Element(group)?.Elements(name).FirstOrDefault(x => (string)x.Attribute("id") == id);
        }

        public XElement GetSceneItemElement(XElement sceneElement, string itemId) => GetChild(sceneElement, "object3d", "item", itemId);

        public XElement GetSceneItemElement(string sceneId, string itemId) => GetSceneItemElement(GetSceneElement(sceneId), itemId);

        public XElement GetCurrentSceneItemElement(string itemId) => GetSceneItemElement(GetCurrentSceneElement(), itemId);

        public XElement GetSceneCarouselElement(XElement sceneElement, string carouselId) => GetChild(sceneElement, "Carousels", "carousel", carouselId);

        public XElement GetCurrentSceneCarouselElement() => GetSceneCarouselElement(GetCurrentSceneElement(), GetCurrentCarousel()?.id);

        public XElement GetCarouselItemElement(string sceneId, string carouselId, string itemId)
        {
            return GetSceneCarouselElement(GetSceneElement(sceneId), carouselId)?.Elements("item").FirstOrDefault(x => (string)x.Attribute("id") == itemId);
        }

        public XElement GetCurrentCarouselItemElement(string itemId)
        {
            // Searches only the carousel that the current scene marks as current.
            return GetCurrentSceneCarouselElement()?.Elements("item").FirstOrDefault(x => (string)x.Attribute("id") == itemId);
        }

        public XElement GetSceneTimelineElement(XElement sceneElement, string timelineId) => GetChild(sceneElement, "Timelines", "timeline", timelineId);

        public XElement GetCurrentSceneTimelineElement(string timelineId) => GetSceneTimelineElement(GetCurrentSceneElement(), timelineId);

        public XElement GetCurrentSceneSplineElement(string splineId) => GetChild(GetCurrentSceneElement(), "Splines", "spline", splineId);

        public XElement GetViewElement(string sceneId, string viewId) => GetChild(GetSceneElement(sceneId), "Views", "view", viewId);

        public XElement GetCurrentViewElement() => GetViewElement(GetCurrentScene()?.id, GetCurrentView()?.id);

        #endregion
    }
}
