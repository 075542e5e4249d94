/*
 * Prepares performer movie files by loading each in a temporary VideoPlayer to read its length. If
 * MovieUtils rejects a format and the user agrees, the file is re-encoded through FFmpeg. The
 * public overloads descend from a scene, timeline or track to single PerformerSettings, running
 * each preparation in turn. A performer is processed only when it is a movie, not yet prepared,
 * and its file exists; it is then marked prepared and given PreparedVideoLenght. That field is
 * shared by all coroutines, so preparations run concurrently can overwrite each other's lengths. A
 * finished re-encode rewrites the path, updates the timeline in the scene file, and stores the new
 * length.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;


public class PerformerTools : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the clip last read; 0 after a failed prepare.
    /// </summary>
    double PreparedVideoLenght = 0;
    

    public void PreparePerformerMovie(GaldaNex.PerformerSettings performer, string timelineId = "")
    {
        StartCoroutine(PreparePerformerMovieCoroutine ( performer, timelineId ));
    }
    public void PreparePerformerMovie(GaldaNex.Timeline timeline)
    {
        StartCoroutine(PreparePerformerMovieCoroutine(timeline));
    }
    public void PreparePerformerMovie(GaldaNex.Track track)
    {
        StartCoroutine(PreparePerformerMovieCoroutine(track));
    }
    public void PreparePerformerMovie(GaldaNex.Scene scene)
    {
        StartCoroutine(PreparePerformerMovieCoroutine(scene));
    }




    public IEnumerator PreparePerformerMovieCoroutine(GaldaNex.Timeline timeline)
    {
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            yield return StartCoroutine(PreparePerformerMovieCoroutine(track));
        }
    }
    public IEnumerator PreparePerformerMovieCoroutine(GaldaNex.Track track)
    {
        if (track.Type != GaldaNex.TrackType.Performer)
            yield break;

        // The renderer is switched off while a track's events prepare, then returned to its
        // earlier state.
        var p_enable = Performer.Play.MovieRendererEnabled;
        Performer.Play.EnableMovieRenderer(false);

        foreach (var events in track.Events)
        {
            yield return StartCoroutine(PreparePerformerMovieCoroutine(events.Performer, ""));
        }

        Performer.Play.EnableMovieRenderer(p_enable);
    }
    public IEnumerator PreparePerformerMovieCoroutine(GaldaNex.Scene scene)
    {
        foreach (var performer in scene.performers)
        {
            yield return StartCoroutine(PreparePerformerMovieCoroutine(performer, ""));
        }
    }




    public IEnumerator PreparePerformerMovieCoroutine(GaldaNex.PerformerSettings performer, string timelineId = "")
    {
        if (performer.TypeIsMovie 
         && !performer.moviePrepared 
         &&  File.Exists(performer.moviePath))
        {            
            yield return StartCoroutine(InternalPreparePerformerMovie(performer, timelineId));

            // Set even when loading failed, so a failed file is not retried and gets length 0.
            performer.moviePrepared = true;
            // When re-encoding finishes later through the callback, the callback stores the
            // length of the re-encoded clip on the performer as well.
            performer.movieLenght = PreparedVideoLenght;
        }
    }    

    private IEnumerator InternalPreparePerformerMovie(GaldaNex.PerformerSettings p, string timelineId)
    {
        bool mesh_active = Performer.MOVIE.gameObject.activeSelf;
        Performer.MOVIE.gameObject.SetActive(true);
        yield return null;

        GameObject g = new GameObject();
        var player = g.AddComponent<VideoPlayer>();

        player.playOnAwake = false;
        player.isLooping = false;
        player.skipOnDrop = true;
        player.url = p.moviePath;
        bool failed = false;
        // The error flag lets the wait below end on failure instead of waiting for isPrepared
        // forever.
        player.errorReceived += (source, message) => failed = true;
        player.Prepare();

        yield return new WaitUntil(() => player.isPrepared || failed);
        if (failed)
        {
            PreparedVideoLenght = 0;
            Destroy(g);
            yield break;
        }

        yield return StartCoroutine(MovieUtils.Instance.WaitForSetTime(player));

        // Stored before validation, so the caller records the original length even while a
        // re-encode is pending.
        PreparedVideoLenght = player.length;
        if (!MovieUtils.Instance.Validate(player.url))
        {
            if (MovieUtils.Instance.CodifyMsg(player.url,"performer movie " + p.name) == DialogResult.Yes)
            {
                // The coroutine ends without destroying g, which the callback reuses to load the
                // re-encoded file.
                FFmpeg.MovieRecoding(player.url, (recoded)=> 
                {
                    StartCoroutine(ApplyRecodedMovie(player, g, p, timelineId, recoded));
                });                
            }
            else
            {
                Destroy(g);
            }

            yield break;            
        }

        PreparedVideoLenght = player.length;
        Destroy(g);
    }

    private IEnumerator ApplyRecodedMovie(VideoPlayer player, GameObject g, GaldaNex.PerformerSettings p, string timelineId, string recoded)
    {
        // Updates both the player and the performer, so later preparation and saving use the new
        // file.
        player.url = p.moviePath = recoded;

        ApplyMovies(timelineId);

        player.Prepare();
        yield return new WaitUntil(() => player.isPrepared);
        PreparedVideoLenght = player.length;
        p.movieLenght = player.length;
        Destroy(g);
    }

    public void ApplyMovies(string timelineId)
    {
        // When no timeline in the current scene has this id, the scene file is left unchanged.
        var Timeline = IVE_Main.manager.GetCurrentScene().Timelines.Find(x => x.id == timelineId);
        if (Timeline == null)
            return;

        var TimelineEle = IVE_Main.manager.GetCurrentSceneTimelineElement(timelineId);
        if (TimelineEle == null)
        {
            Engine.Message($"Non trovo la timeline <timeline id=\"{timelineId}\"> nel file {IVE_Main.IveSceneManager}");
            return;
        }
        // The new element is inserted after the old one before the old is removed, so it keeps the
        // same position in the file.
        TimelineEle.AddAfterSelf(Timeline.GetElement());
        TimelineEle.Remove();
        IVE_Main.manager.Save();
    }
}
