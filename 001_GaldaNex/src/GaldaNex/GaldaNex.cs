using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace GaldaNex
{
    /// <summary>
    /// Scene settings
    /// </summary>
    [Serializable]
    public class Scene : SceneBase
    {
        /// <summary>
        /// Gain applied to the scene's 3D objects
        /// </summary>
        public float OverallGain;
        /// <summary>
        /// Scene performers
        /// </summary>
        public List<PerformerSettings> performers = new List<PerformerSettings>();
        public List<LoudnessContainer> LoudnessContainer = new List<LoudnessContainer>();

        public Scene() : base() { }

        /// <summary>
        /// New scene
        /// </summary>
        /// <param name="name">Name of the scene</param>
        public Scene(string name) : base(name)
        {
            // Subscribed once per scene built with a name; the handler is never removed, so it
            // runs on every scene change and also clears the loudness of scenes that are not
            // changing.
            ManagerBase.BeforeSceneChanges += (_) => ClearLoudness();
        }

        public new void Init()
        {
            base.Init();
            foreach (var performer in performers)
                performer.camera.GetParameterFromDescription();
            // Runs after base.Init, so the object3d list and timelines are loaded before
            // containers are built from them.
            InitLoudness(true);
        }

        public new void Clear()
        {
            // Detaches the performer before base.Clear so it is not removed along with the scene's
            // objects.
            if (Performer.Go)
                Performer.Go.transform.parent = null;
            base.Clear();
        }

        /// <summary>
        /// Set the index performer of the scene
        /// </summary>
        /// <param name="index">Index of the performer</param>
        public void SetPerformer(int index)
        {
            // Nothing happens while no player exists; p may be null when no performer has the
            // index, and SetPerformer is still passed that null.
            if (Performer.Play != null)
            {
                var p = performers.Find(x => x.index == index);
                Performer.Play.SetPerformer(p, false, true);
                p?.PerformerFromPlace();
            }
        }

        /// <summary>
        /// Get the performer with the given index
        /// </summary>
        /// <param name="index">Index of the performer</param>
        /// <returns>If found, the performer with the index provided, otherwise a new PerformerSettings</returns>
        public PerformerSettings GetPerformer(int index)
        {
            var p = performers.Find(x => x.index == index);
            // A fresh default PerformerSettings is returned instead of null, and it is not added
            // to the list.
            if (p == null)
                p = new PerformerSettings();
            return p;
        }

        #region Loudness

        /// <summary>
        /// Initialize loudness of scene items and performer
        /// </summary>
        /// <param name="create">If true creates the GameObject container</param>
        private void InitLoudness(bool create)
        {
            // OverallGain is written to the mixer's exposed "OverallVolume" parameter before the
            // containers are built.
            RecordingManager.Instance.RecordingGroup.audioMixer.SetFloat("OverallVolume", OverallGain);
            GetLoudness(create);
        }

        /// <summary>
        /// Create a Gameobject suitable to contain the audio/image of the <paramref name="container"/>
        /// </summary>
        /// <param name="container">Media to store</param>
        /// <returns></returns>
        private GameObject CreateLoudness(LoudnessContainer container)
        {
            GameObject go;

            // The container's Url is the full path; an existing child with that path is reused, so
            // one media file never gets two GameObjects.
            go = GetLoudnessGameobject(container.Loudness.Url);
            if (go != null)
                return go;
            // The GameObject is named with the full path because GetLoudnessGameobject looks
            // children up by that name.
            go = new GameObject(container.Loudness.Url);

            // store the loudness
            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            SetAudioSourceLoudness(audioSource, container.Loudness);

            // init loudness data
            go.AddComponent<AudioMeter>();

            // AUDIO containers play a clip directly; MOVIE and PERFORMER containers get their
            // sound from a VideoPlayer reading the file at Url.
            if (container.Type == LoudnessType.AUDIO)
                audioSource.clip = container.AudioClip;
            else
            {
                var videoPlayer = go.AddComponent<VideoPlayer>();
                videoPlayer.source = VideoSource.Url;
                videoPlayer.url = container.Loudness.Url;
                videoPlayer.playOnAwake = videoPlayer.isLooping = false;
                videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                // Routes the movie's audio track 0 into the AudioSource created above, so the
                // mixer group and volume set on it also apply to the movie sound.
                videoPlayer.SetTargetAudioSource(0, audioSource);
                videoPlayer.Prepare();
                // Prepare starts loading the movie asynchronously and Stop follows at once, so the
                // player is left stopped and nothing plays until the media is explicitly started.
                videoPlayer.Stop();
            }

            // set loudness container parent
            go.transform.SetParent(LoudnessGameObjects.transform);

            return go;
        }

        /// <summary>
        /// Add item media to the scene
        /// </summary>
        /// <param name="name">Scene unique ID</param>
        /// <param name="container">Container of the media</param>
        /// <returns></returns>
        public GameObject AddLoudness(string name, LoudnessContainer container)
        {
            var go = GetLoudnessGameobject(name);
            if (go != null)
                return go;
            // The url is normalised to a full path, the same key used to name the GameObject and
            // to match containers.
            container.Loudness.Url = IVE_Main.manager.GetFullPath(name);
            return CreateLoudness(container);
        }

        /// <summary>
        /// Delete the item media container
        /// </summary>
        /// <param name="container"></param>
        private void DeleteLoudness(LoudnessContainer container)
        {
            if (container == null)
                return;
            // Destroy receives null when no GameObject exists for the url; the container is
            // removed from the list either way.
            GameObject.Destroy(GetLoudnessGameobject(container.Loudness.Url));
            LoudnessContainer.Remove(container);
        }

        /// <summary>
        /// Remove all container
        /// </summary>
        private void ClearLoudness()
        {
            // The list is emptied before the GameObjects are destroyed; Destroy takes effect at
            // the end of the frame, so the children still exist during the loop.
            LoudnessContainer.Clear();

            // Unity's overloaded bool check also handles a container GameObject that has already
            // been destroyed.
            if (!LoudnessGameObjects)
                return;

            foreach (Transform item in LoudnessGameObjects.transform)
                GameObject.Destroy(item.gameObject);
        }

        /// <summary>
        /// Set the loudness of an AudioSource
        /// </summary>
        /// <param name="audioSource">AudioSource</param>
        /// <param name="loudness">Loudness volume</param>
        private void SetAudioSourceLoudness(AudioSource audioSource, Loudness loudness)
        {
            // Analysed media goes to the mixer group chosen from its gain, and unanalysed media
            // goes to the shared recording group; Volume is applied in both cases.
            if (loudness.IsAnalysed)
            {
                var audioMixerGroup = RecordingManager.Instance.GetGroup(loudness.Gain).Item1;
                audioSource.outputAudioMixerGroup = audioMixerGroup;
            }
            else
                audioSource.outputAudioMixerGroup = RecordingManager.Instance.RecordingGroup;
            audioSource.volume = loudness.Volume;
        }

        /// <summary>
        /// Get the media container of the scene item
        /// </summary>
        /// <param name="create">If true create a new one if not present</param>
        /// <returns></returns>
        public List<LoudnessContainer> GetLoudness(bool create)
        {
            // Keyed by full path: collects every media file found in this pass, so duplicates are
            // skipped and leftover containers can be recognised as unused.
            Dictionary<string, LoudnessContainer> Urls = new Dictionary<string, LoudnessContainer>();

            // search loudness data for scene movies
            foreach (var item in object3dList)
                if (item.type == ItemType.MOVIE)
                    IsInScene(item.path, create, LoudnessType.MOVIE, null, item.go.GetComponent<IVE_Movie>());

            // search loudness data for performer movies
            foreach (var performer in performers)
                if (performer.TypeIsMovie)
                    IsInScene(performer.moviePath, create, LoudnessType.PERFORMER);

            // search loudness data for movie and audio timeline
            foreach (var timeline in Timelines)
                foreach (var track in timeline.Tracks)
                {
                    if (track.Type == TrackType.Audio)
                        IsInScene(track.Item, create, LoudnessType.AUDIO, track.AudioClip);
                    else if (track.Type == TrackType.Performer)
                        foreach (var ev in track.Events)
                            IsInScene(ev.Performer.moviePath, create, LoudnessType.PERFORMER);
                }

            // delete any Gameobject not used
            if (create)
            {
                // Unused containers are gathered first and deleted afterwards, because
                // DeleteLoudness removes from LoudnessContainer and that list cannot change while
                // it is being enumerated.
                var lci = new List<LoudnessContainer>();
                foreach (var item in LoudnessContainer)
                    if (!Urls.ContainsKey(item.Loudness.Url))
                        lci.Add(item);
                foreach (var item in lci)
                    DeleteLoudness(item);
            }

            return LoudnessContainer;

            // Returns true only when the path exists and is seen for the first time in this pass;
            // the result is not used by the callers above.
            bool IsInScene(string url, bool create, LoudnessType type, AudioClip audioClip = null, IVE_Movie iveMovie = null)
            {
                // url must be loadable
                var path = IVE_Main.manager.GetFullPath(url);
                // Files missing on disk are skipped, so no container is created or kept for them;
                // with create set, an existing container for a missing file is deleted below.
                if (!File.Exists(path))
                    return false;

                // The same file used by several items, performers or tracks gets a single
                // container; the first reference found decides its type, clip and movie.
                if (Urls.ContainsKey(path))
                    return false;

                var container = LoudnessContainer.Find(x => x.Loudness.Url == path);
                if (container == null)
                {
                    container = new LoudnessContainer
                    {
                        AudioClip = audioClip,
                        Type = type,
                        IveMovie = iveMovie,
                        Loudness = new Loudness { Url = path }
                    };
                    LoudnessContainer.Add(container);
                }

                // These are overwritten even on an existing container, so the type and clip always
                // follow the reference found first in the current scene.
                container.AudioClip = audioClip;
                container.Type = type;
                container.IveMovie = iveMovie;

                // With create false only the container list is refreshed, and no GameObjects are
                // created or deleted, as when saving.
                if (create)
                    // create a new Gameobject
                    CreateLoudness(container);

                Urls.Add(path, container);

                return true;
            }
        }

        /// <summary>
        /// Get the Gameobject containing the media of the item
        /// </summary>
        /// <param name="name">Unique ID of the item</param>
        /// <returns>If found, the Gameobject, otherwise null</returns>
        public GameObject GetLoudnessGameobject(string name)
        {
            // An empty container gives null right away; a full path matches a child name
            // exactly, because the names hold the full paths.
            if (LoudnessGameObjects.transform.childCount == 0)
                return null;
            // find the gameobject with the full specified path
            var path = IVE_Main.manager.GetFullPath(name);
            var obj = FindLoudnessChild(path);
            if (obj == null)
            {
                // check if it's a movie of the scene
                var movieName = Path.GetFileName(path);
                var item = object3dList.Find(x => x.id == movieName);
                if (item != null)
                {
                    // find the movie usign the scene path
                    path = IVE_Main.manager.GetFullPath(item.path);
                    obj = FindLoudnessChild(path);
                }
            }
            if (obj == null)
                return null;
            return obj.gameObject;
        }

        private Transform FindLoudnessChild(string path)
        {
            foreach (Transform child in LoudnessGameObjects.transform)
                if (child.name == path)
                    return child;
            return null;
        }

        /// <summary>
        /// Used after editing item loudness
        /// </summary>
        public void UpdateItemLoudness()
        {
            // Copies edited gain and volume from each container back into the settings that own
            // the same media, so they are saved and applied the next time it plays.
            foreach (var item in LoudnessContainer)
                if (item.Type == LoudnessType.MOVIE)
                {
                    foreach (var sceneItem in object3dList)
                        if (sceneItem.type == ItemType.MOVIE && IVE_Main.manager.GetFullPath(sceneItem.path) == item.Loudness.Url)
                        {
                            sceneItem.movie.gain = item.Loudness.Gain;
                            sceneItem.movie.volume = item.Loudness.Volume;

                            if (sceneItem.go.TryGetComponent<AudioSource>(out AudioSource audioSource))
                            {
                                // media in movie item
                                var audioMixerGroup = RecordingManager.Instance.GetGroup(sceneItem.movie.gain).Item1;
                                audioSource.outputAudioMixerGroup = audioMixerGroup;
                                audioSource.volume = sceneItem.movie.volume;
                            }
                        }

                    foreach (var timeline in Timelines)
                        foreach (var track in timeline.Tracks)
                            if (track.Type == TrackType.Movie && track.IVE_Movie.Item.id == item.IveMovie.Item.id)
                            { // movie in timeline
                                foreach (var ev in track.Events)
                                {
                                    ev.Movie.gain = item.Loudness.Gain;
                                    ev.Movie.volume = item.Loudness.Volume;
                                }
                                break;
                            }
                }
                else if (item.Type == LoudnessType.PERFORMER)
                {
                    foreach (var performer in performers)
                        if (performer.TypeIsMovie && IVE_Main.manager.GetFullPath(performer.moviePath) == item.Loudness.Url)
                        {
                            performer.movieGain = item.Loudness.Gain;
                            performer.movieVolume = item.Loudness.Volume;
                        }

                    foreach (var timeline in Timelines)
                        foreach (var track in timeline.Tracks)
                            if (track.Type == TrackType.Performer)
                            {
                                foreach (var ev in track.Events)
                                    if (IVE_Main.manager.GetFullPath(ev.Performer.moviePath) == item.Loudness.Url)
                                    {
                                        ev.Performer.movieGain = item.Loudness.Gain;
                                        ev.Performer.movieVolume = item.Loudness.Volume;
                                    }
                                // Continues with the next track, so every performer track in the
                                // same timeline is updated.
                                continue;
                            }
                }
        }

        /// <summary>
        /// Stop any media in the scene
        /// </summary>
        public void StopLoudness()
        {
            foreach (Transform obj in LoudnessGameObjects.transform)
                StopLoudness(obj);
        }

        /// <summary>
        /// Stop media at given path
        /// </summary>
        /// <param name="name">Path file</param>
        private void StopLoudness(string name)
        {
            var go = GetLoudnessGameobject(name);
            if (go)
                StopLoudness(go.transform);
        }

        /// <summary>
        /// Stop any media in the Gameobject child
        /// </summary>
        /// <param name="child">Media container</param>
        private void StopLoudness(Transform child)
        {
            if (child.TryGetComponent<AudioSource>(out var audioSource))
                audioSource.Stop();
            if (child.TryGetComponent<VideoPlayer>(out var videoPlayer))
                videoPlayer.Stop();
        }

        /// <summary>
        /// Stop the media in the timeline
        /// </summary>
        /// <param name="timeline">Timeline</param>
        public void StopLoudness(Timeline timeline)
        {
            foreach (var track in timeline.Tracks)
            {
                // Movie tracks are stopped through the player's current url, so a track whose
                // player has not been created is skipped.
                if (track.Type == TrackType.Movie)
                    if (track.IVE_Movie.MoviePlayer != null)
                        StopLoudness(track.IVE_Movie.MoviePlayer.url);
                if (track.Type == TrackType.Audio)
                    StopLoudness(track.Item);
                else if (track.Type == TrackType.Performer)
                    foreach (var ev in track.Events)
                        if (ev.Performer.TypeIsMovie)
                            StopLoudness(ev.Performer.moviePath);
            }
        }

        /// <summary>
        /// Delete the loudness analysis data
        /// </summary>
        public void DeleteLoudnessAnalisys()
        {
            // Resets the gain to 0 and removes the saved element, then rebuilds the containers
            // without creating GameObjects, so those already cleared stay gone.
            OverallGain = 0;
            IVE_Main.manager.GetSceneElement(id).Element("Loudness")?.Remove();
            ClearLoudness();
            InitLoudness(false);
        }

        #endregion

        #region Save

        /// <summary>
        /// Update the loudness element in the scene xml element
        /// </summary>
        public void UpdateLoudnessElements()
        {
            var sceneElement = IVE_Main.manager.GetSceneElement(id);
            // Replaces any earlier Loudness element, so the scene never holds two of them.
            sceneElement.Element("Loudness")?.Remove();
            sceneElement.Add(GetLoudnessElements());
        }

        /// <summary>
        /// Update the timeline, loudness and object3d elements of the scene xml element
        /// </summary>
        public void UpdateSceneLoudnessElements()
        {
            UpdateLoudnessElements();

            var sceneElement = IVE_Main.manager.GetSceneElement(id);

            // timeline
            var timelinesElement = sceneElement.Element("Timelines");
            foreach (var timeline in Timelines)
            {
                // Each timeline element is removed and re-added at the end of Timelines, so the
                // timelines' order in the file can change.
                IVE_Main.manager.GetSceneTimelineElement(sceneElement, timeline.id).Remove();
                timelinesElement.Add(timeline.GetElement());
            }

            // object3d
            var object3dElement = sceneElement.Element("object3d");
            foreach (var item in object3dList)
                if (item.type == ItemType.MOVIE)
                {
                    IVE_Main.manager.GetSceneItemElement(sceneElement, item.id).Remove();
                    object3dElement.Add(item.GetElement(false));
                }

            // performer
            var viewLastElements = sceneElement.Element("Views");
            // Every performer element is removed and all of them are written again just before the
            // Views element, which must already exist.
            sceneElement.Elements("performer").Remove();
            foreach (var p in performers)
                viewLastElements.AddBeforeSelf(p.GetElement());
        }

        /// <summary>
        /// Get the loudness and gain element of the scene
        /// </summary>
        /// <returns>Loudness and gain element</returns>
        private XElement GetLoudnessElements()
        {
            var element = new XElement("Loudness");
            // create is false, so saving never creates or destroys media GameObjects.
            var loudness = GetLoudness(false);
            foreach (var item in loudness)
                element.Add(item.GetElement());
            // overallGain is written only when there is media, rounded to 3 decimals, for example
            // 1.23456 gives 1.235.
            if (loudness.Count > 0)
                element.Add(new XAttribute("overallGain", Math.Round(OverallGain, 3)));
            return element;
        }
        #endregion
    }

    /// <summary>
    /// Camera view settings
    /// </summary>
    [Serializable]
    public class View : ViewBase
    {
        /// <summary>
        /// Performer index, -1 if none (will hide the performer)
        /// </summary>
        public int performerIndex = -1;

        public View() : base() { }

        /// <summary>
        /// New Viewpoint
        /// </summary>
        /// <param name="name">Viewpoint's name</param>
        /// <param name="parent">POV Gameobject parent</param>
        public View(string name, Transform parent) : base(name, parent) { }

        /// <summary>
        /// Show this viewpoint using either Carousel.Attach or simple Transform in POV component
        /// </summary>
        /// <param name="carouselAttach">If true use Carousel.Attach of the current scene, otherwise simply Transform parent</param>
        /// <param name="oldPerformerIndex">Index of the last performer</param>
        public void Show(bool carouselAttach, int oldPerformerIndex)
        {
            Show(carouselAttach);

            // The performer is swapped here only while the performer fitting window is hidden and
            // the index actually changed.
            if (UIManager.GetWindowController<FitoutPerformerController>().IsWindowHide && oldPerformerIndex != performerIndex)
                CurrentScene.SetPerformer(performerIndex);

            // A negative index means no performer, so the chroma key window is closed too.
            if (performerIndex < 0)
                UIManager.HideWindow<FitoutChromaKeyController>();
        }

        public new XElement GetElement()
        {
            var elem = base.GetElement();
            var performerElement = new XElement("performer");
            performerElement.SetAttributeValue("index", performerIndex);
            elem.Add(performerElement);
            return elem;
        }

        public PerformerSettings GetPerformer() => CurrentScene.GetPerformer(performerIndex);
    }

    [Serializable]
    public class Manager : ManagerBase
    {
        /// <summary>
        /// Index of the current ChromaKey
        /// </summary>
        public int CurrentChroma { get; protected set; }

        /// <summary>
        /// User ChromaKey list
        /// </summary>
        public List<ChromaKey> ChromaKeys = new List<ChromaKey>();

        #region Scene / Views

        /// <summary>
        /// Change the current Scene
        /// </summary>
        /// <param name="s">Index of the scene</param>
        /// <returns>The changed scene, otherwise null (e.g. scene index out of bounds)</returns>
        public override Scene SetScene(int s)
        {
            if (!Engine.HasStarted)
                return null;
            if (Scenes.Count == 0)
                return null;

            // save the performer of the last view and use it to the next scene
            var oldView = GetCurrentView();
            PerformerSettings oldPerformer = null;
            if (oldView != null)
                oldPerformer = oldView.GetPerformer();

            // Wrap around: -1 selects the last scene, and any index past the end selects the
            // first. With 3 scenes, -1 becomes 2 and 5 becomes 0.
            if (s < 0) // if the index is less than zero select the last item in the list
                s = Scenes.Count - 1;
            if (s >= Scenes.Count) // if the index is out of range select the first item in the list instead
                s = 0;

            // nothing to do
            if (currentScene == s)
                return Scenes[currentScene];

            // clears the scene of the current (old) scene if exists
            if (currentScene >= 0)
                BeforeSceneChanges?.Invoke(Scenes[currentScene]);

            // clear scenes objects and chroma
            ResetScenes();

            // change scene
            currentScene = s;
            var scene = Scenes[currentScene];

            // some scenes has default viewpoints so not using it can create problems using the same gameobject container
            var oldViewIndex = scene.currentView;

            // null before Carousel and object3d otherwise will attach the new scene items with the userview
            foreach (var carousel in scene.carouselList)
                scene.SetAllCarousel();

            // reset the view index
            scene.currentView = oldViewIndex;

            // get the current view
            oldView = GetCurrentView();

            // get the current view performer
            var currentPerformer = oldView.GetPerformer();

            // set new performer
            SetPerformer(true, oldPerformer, currentPerformer);

            // store the grammar of the scene to the global shared grammar
            IVE_Main.InitGrammar();

            // activate the scene (will activate the object3d goList)
            if (scene.Go != null)
                scene.Go.SetActive(true);

            // init the scene with loudness, timelines
            scene.Init();

            // set the viewpoint
            oldView.Show(true, -1);

            // invoke OnSceneChanged
            OnSceneChanged?.Invoke(scene);

            // return the changed scene
            return scene;
        }

        /// <summary>
        /// Change the viewpoint of the current scene
        /// </summary>
        /// <param name="v">Viewpoint index. -1 will select the last viewpoint and a number above mean the first one</param>
        /// <param name="carouselAttach">If true use Carousel.Attach, otherwise simply Transform parent</param>
        /// <returns></returns>
        public override View SetView(int v, bool carouselAttach = true)
        {
            // Same wrap rule as SetScene: -1 selects the last view and an index past the end
            // selects the first.
            if (v < 0) // wrap around: if the index is less than zero select the last item
                v = Scenes[currentScene].viewList.Count - 1;
            if (v >= Scenes[currentScene].viewList.Count) // if the index is out of bounds select the first item
                v = 0;

            int oldView = Scenes[currentScene].currentView;
            View oldViewPoint = Scenes[currentScene].viewList[oldView];
            PerformerSettings oldPerformer = oldViewPoint?.GetPerformer();
            Scenes[currentScene].currentView = v;
            View newViewPoint = Scenes[currentScene].viewList[v];
            PerformerSettings newPerformer = newViewPoint?.GetPerformer();
            // The performer is switched before Show, which compares against the old view's
            // performer index.
            SetPerformer(false, oldPerformer, newPerformer);

            newViewPoint.Show(carouselAttach, oldViewPoint.performerIndex);

            OnSetView?.Invoke(newViewPoint);
            return newViewPoint;
        }

        /// <summary>
        /// Set the current performer and its place
        /// </summary>
        /// <param name="changeScene">Set if the performer change in a scene</param>
        /// <param name="oldPerformer">The previous performer</param>
        /// <param name="newPerformer">The new performer</param>
        private void SetPerformer(bool changeScene, PerformerSettings oldPerformer, PerformerSettings newPerformer)
        {
            // Without a performer GameObject nothing is shown or hidden.
            if (!Performer.Go)
                return;

            if (changeScene)
            {
                // update the performer place only if another scene is loaded
                var scene = Scenes[currentScene].Go;
                if (scene)
                    // PlayPerformer at the end will set the place of the performer
                    Performer.Go.transform.parent = scene.transform;

                if (newPerformer.index < 0)
                    Performer.Play.HidePerformer();
                else
                {
                    newPerformer.PerformerFromPlace();
                    Performer.Play.ShowPerformer();
                }

                return;
            }

            if (newPerformer.index < 0)
                Performer.Play.HidePerformer();
            else
            {
                // Within one scene the place is reset only when the performer changes, so a
                // performer shared between views keeps its place.
                if (oldPerformer.index != newPerformer.index)
                    newPerformer.PerformerFromPlace();
                Performer.Play.ShowPerformer();
            }
        }
        #endregion

        public override void Unload()
        {
            base.Unload();

            ChromaKeys.Clear();
        }

        /// <summary>
        /// Load all the scenes from the specified file
        /// </summary>
        /// <param name="file">The settings file</param>
        public override void Load(string file)
        {
            if (!Engine.HasStarted)
                return;

            // The performer is detached before base.Load rebuilds the scenes, so it is not
            // destroyed with them.
            if (Performer.Go)
                Performer.Go.transform.SetParent(null);

            base.Load(file);

            // load performers
            foreach (var scene in Scenes)
            {
                // get the scene element
                var se = GetSceneElement(scene.id);
                if (se != null)
                    // load any performer of the scene
                    foreach (var en in se.Elements("performer"))
                    {
                        var performer = new PerformerSettings();
                        LoadPerformer(en, ref performer);
                        scene.performers.Add(performer);
                    }
                // load the performer of the viewpoint
                foreach (var view in scene.viewList)
                {
                    // get the viewpoint element
                    var ve = GetViewElement(scene.id, view.id);
                    if (ve != null)
                    {
                        var elem = ve.Element("performer");
                        if (elem != null)
                        {
                            // get the index of the performer of the scene
                            var att = elem.Attribute("index");
                            if (att != null)
                                int.TryParse(att.Value, out view.performerIndex);
                        }
                    }
                }
            }

            // Indexes 0 and 1 are always the BASE and ADVANCED defaults; RemoveChromaKey relies on
            // this to refuse removing them.
            ChromaKeys.Clear();
            // add base and advanced default ChromaKeys
            ChromaKeys.Add(new ChromaKey { Id = new ChromaKeyId(ChromaKeyType.BASE, "Default") });
            ChromaKeys.Add(new ChromaKey { Id = new ChromaKeyId(ChromaKeyType.ADVANCED, "Default") });
            // add user ChromaKeys
            foreach (var ChromaKeyElement in rootElement.Elements("ChromaKey"))
            {
                var chroma = new ChromaKey(ChromaKeyElement);
                // User keys named "Default" are skipped so they never shadow or duplicate the
                // built-in defaults.
                if (chroma.Id.Name != "Default")
                    ChromaKeys.Add(chroma);
            }

            // set the chroma index to the last chroma
            CurrentChroma = ChromaKeys.Count - 1;
        }

        protected override void LoadPerformerEvent(XElement elemento, ref Event _event)
        {
            var elem = elemento.Attribute("performerType");
            if (elem != null)
                Enum.TryParse(elem.Value, true, out _event.Performer.type);

            elem = elemento.Attribute("flip");
            if (elem != null)
                _event.Performer.flip = SettingManager.ConvertToBool(elem.Value);

            elem = elemento.Attribute("imageIndex");
            // int.Parse throws on a malformed value, unlike the TryParse calls that keep the old
            // or default value.
            if (elem != null)
                _event.Performer.imageIndex = int.Parse(elem.Value);

            elem = elemento.Attribute("moviePath");
            if (elem != null)
                _event.Performer.moviePath = IVE_Main.IVE_Loader.GetPath(elem.Value);

            elem = elemento.Attribute("movieStartTime");
            if (elem != null)
                double.TryParse(elem.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _event.Performer.movieStartTime);

            elem = elemento.Attribute("movieVolume");
            if (elem != null)
                float.TryParse(elem.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _event.Performer.movieVolume);

            elem = elemento.Attribute("hideOnEnd");
            if (elem != null)
                _event.Performer.hideOnEnd = SettingManager.ConvertToBool(elem.Value);

            elem = elemento.Attribute("fadein");
            if (elem != null)
                _event.PerformerFadeIn = SettingManager.ConvertToFloat(elem.Value);

            elem = elemento.Attribute("fadeout");
            if (elem != null)
                _event.PerformerFadeOut = SettingManager.ConvertToFloat(elem.Value);

            elem = elemento.Attribute("liveCameraName");
            if (elem != null)
                _event.Performer.camera.LiveCameraName = elem.Value;

            elem = elemento.Attribute("liveCameraIndex");
            if (elem != null)
                _event.Performer.camera.LiveCameraIndex = int.Parse(elem.Value);

            elem = elemento.Attribute("liveCameraDeinterlace");
            if (elem != null)
                _event.Performer.camera.Deinterlace = SettingManager.ConvertToBool(elem.Value);

            elem = elemento.Attribute("liveCameraMode");
            if (elem != null)
            {
                // The description is derived from the mode first; an explicit
                // liveCameraDescription read next overrides it.
                _event.Performer.camera.LiveCameraMode = int.Parse(elem.Value);
                _event.Performer.camera.Description = _event.Performer.camera.GetDescriptionFromParameter();
            }

            elem = elemento.Attribute("liveCameraDescription");
            if (elem != null)
                _event.Performer.camera.Description = elem.Value;

            var se = elemento.Element("ChromaKey");
            if (se != null)
                _event.Performer.chromaKeyId = new ChromaKeyId(se);
        }

        /// <summary>
        /// Load the performer settings from its xml file
        /// </summary>
        /// <param name="elemento">Performer xml element</param>
        /// <param name="performer">Will contains the loaded data</param>
        private void LoadPerformer(XElement elemento, ref PerformerSettings performer)
        {
            var elem = elemento.Attribute("index");
            if (elem != null)
                int.TryParse(elem.Value, out performer.index);

            elem = elemento.Attribute("name");
            if (elem != null)
                performer.name = elem.Value;

            elem = elemento.Attribute("flip");
            if (elem != null)
                performer.flip = SettingManager.ConvertToBool(elem.Value);

            elem = elemento.Attribute("type");
            if (elem != null)
                Enum.TryParse(elem.Value, true, out performer.type);

            // image type elements
            var se = elemento.Element("image");
            if (se != null)
            {
                elem = se.Attribute("index");
                if (elem != null)
                    performer.imageIndex = int.Parse(elem.Value);
            }

            // movie type elements
            se = elemento.Element("movie");
            if (se != null)
            {
                elem = se.Attribute("path");
                if (elem != null)
                    performer.moviePath = IVE_Main.IVE_Loader.GetPath(elem.Value);
                elem = se.Attribute("startTime");
                if (elem != null)
                    double.TryParse(elem.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out performer.movieStartTime);
                elem = se.Attribute("volume");
                if (elem != null)
                    float.TryParse(elem.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out performer.movieVolume);
                elem = se.Attribute("hideOnEnd");
                if (elem != null)
                    performer.hideOnEnd = SettingManager.ConvertToBool(elem.Value);
            }

            // camera type elements
            se = elemento.Element("livecamera");
            if (se != null)
            {
                elem = se.Attribute("name");
                if (elem != null)
                    performer.camera.LiveCameraName = elem.Value;
                elem = se.Attribute("index");
                if (elem != null)
                    performer.camera.LiveCameraIndex = int.Parse(elem.Value);
                elem = se.Attribute("deinterlace");
                if (elem != null)
                    performer.camera.Deinterlace = SettingManager.ConvertToBool(elem.Value);
                elem = se.Attribute("mode");
                if (elem != null)
                {
                    performer.camera.LiveCameraMode = int.Parse(elem.Value);
                    performer.camera.Description = performer.camera.GetDescriptionFromParameter();
                }
                elem = se.Attribute("description");
                if (elem != null)
                    performer.camera.Description = elem.Value;
            }

            // get the Position element and setup the performer place
            LoadPosRotScale(elemento, ref performer.place);

            // chroma
            se = elemento.Element("ChromaKey");
            if (se != null)
                performer.chromaKeyId = new ChromaKeyId(se);
        }

        #region ChromaKey

        /// <summary>
        /// Get the current Chroma Key
        /// </summary>
        /// <returns>The current ChromaKey</returns>
        public ChromaKey GetChromaKey()
        {
            // Null when the list is empty or the index is out of range, for example after the keys
            // are cleared on Unload.
            if (CurrentChroma < 0 || ChromaKeys.Count <= CurrentChroma)
                return null;

            return ChromaKeys[CurrentChroma];
        }

        /// <summary>
        /// Change the current Chroma Key using the next in the list
        /// </summary>
        /// <returns>The current ChromaKey</returns>
        public ChromaKey SwitchChromaKey()
        {
            // Cycles through the keys; after the last one it goes back to index 0.
            CurrentChroma++;
            if (CurrentChroma >= ChromaKeys.Count)
                CurrentChroma = 0;
            return GetChromaKey();
        }

        /// <summary>
        /// Set the index and return the current Chroma Key
        /// </summary>
        /// <param name="index">Index of the ChromaKey</param>
        /// <returns>The current ChromaKey</returns>
        public ChromaKey SetChromaKey(int index)
        {
            // With an empty list Clamp gives 0 and GetChromaKey returns null; a FindIndex miss of
            // -1 selects index 0.
            CurrentChroma = Mathf.Clamp(index, 0, ChromaKeys.Count - 1);
            return GetChromaKey();
        }

        /// <summary>
        /// Set the index and return the current Chroma Key
        /// </summary>
        /// <param name="id">Chorma Id to select</param>
        /// <returns></returns>
        public ChromaKey SetChromaKey(ChromaKeyId id) => SetChromaKey(id.Type, id.Name);

        /// <summary>
        /// Set the index and return the current Chroma Key
        /// </summary>
        /// <param name="type">Type to select</param>
        /// <param name="name">Name of the key to select</param>
        /// <returns></returns>
        public ChromaKey SetChromaKey(ChromaKeyType type, string name) 
            => SetChromaKey(ChromaKeys.FindIndex(x => x.Id.ItsMe(type, name)));

        /// <summary>
        /// Remove the current Chroma Key
        /// </summary>
        /// <returns>True if the Chroma was removed,otherwise false</returns>
        public bool RemoveChromaKey()
        {
            return RemoveChromaKey(CurrentChroma);
        }

        /// <summary>
        /// Remove the specified chroma at the index in the list
        /// </summary>
        /// <param name="index">Index of the ChromaKey</param>
        /// <returns>True if the Chroma was removed,otherwise false</returns>
        public bool RemoveChromaKey(int index)
        {
            if (index < 0 || index >= ChromaKeys.Count)
            {
                Engine.Message($"Index out of ChromaKey list bounds (0;{ChromaKeys.Count - 1})");
                return false;
            }
            if (index < 2)
            {
                Engine.Message($"Could not remove first or second ChromaKey");
                return false;
            }
            ChromaKeys.RemoveAt(index);
            // The selection moves to the previous key when the removed key was the current one,
            // otherwise it stays on the same key.
            if (index <= CurrentChroma)
                CurrentChroma--;
            // Overwrites the now-current key with itself only to write every key back to the file
            // and save.
            SaveChromaKey(GetChromaKey(), true, null);
            return true;
        }

        /// <summary>
        /// Remove the ChromaKey with the given type and name
        /// </summary>
        /// <param name="type">Type to remove</param>
        /// <param name="name">Name of the key to remove</param>
        /// <returns></returns>
        public bool RemoveChromaKey(ChromaKeyType type, string name)
            => RemoveChromaKey(ChromaKeys.FindIndex(x => x.Id.ItsMe(type, name)));

        /// <summary>
        /// Save a ChromaKey
        /// </summary>
        /// <param name="ChromaKey">The ChromaKey to save</param>
        /// <param name="overwrite">If true overwrite an existing ChromaKey</param>
        /// <param name="oldName">Old name of the chroma, used to search the chroma in the list if the chroma name is changed</param>
        public void SaveChromaKey(ChromaKey ChromaKey, bool overwrite, string oldName = null)
        {
            if (overwrite)
            {
                var name = oldName == null ? ChromaKey.Id.Name : oldName;
                var index = ChromaKeys.FindIndex(x => x.Id.ItsMe(ChromaKey.Id.Type, name));
                // An overwrite for a key that cannot be found does nothing to the list, but the
                // file is still rewritten.
                if (index >= 0)
                {
                    // When the renamed key is the one the playing performer uses, its id is
                    // updated as well, so the reference follows the new name.
                    if (Performer.Play.CurrentSettings.chromaKeyId.ItsMe(ChromaKey.Id.Type, name))
                        Performer.Play.CurrentSettings.chromaKeyId.CopyFrom(ChromaKey.Id);
                    ChromaKeys[index].CopyFrom(ChromaKey);
                }
            }
            else
            {
                ChromaKeys.Add(ChromaKey);
                CurrentChroma = ChromaKeys.Count - 1;
            }

            // All user keys are written again in list order; the defaults are never stored in the
            // file.
            rootElement.Elements("ChromaKey").Remove();
            foreach (var item in ChromaKeys)
                if (item.Id.Name != "Default")
                    rootElement.Add(item.GetElement());

            Save();
        }
        #endregion

        public XElement GetPerformerElement(string sceneId, int index)
        {
            var se = GetSceneElement(sceneId);
            if (se == null)
                return null;

            // Attribute("index") must exist on every performer element, otherwise reading Value
            // throws.
            return se.Elements("performer").Where(x => x.Attribute("index").Value == index.ToString()).FirstOrDefault();
        }
    }
}
