/*
 * Shows a selection window holding a tree built from the scene manager's data. InitializeTree
 * walks every scene and adds child rows per scene for its 3D objects, views, carousels with their
 * items, timelines, splines, performers and chart clusters, then passes the root row to the base
 * Initialize. AssignCallback replaces the double-click handling by disposing first and then
 * subscribing the given delegate.
 */
using UnityEngine;

using System;


public class TreeWindowController : GenericSelectionWindowController
{
    public override string Name => "TreeWindow";
    public override WindowController WindowController => windowController;

    // Start is called before the first frame update
    protected void Start()
    {
        base.Start();
    }


    /// <summary>
    /// Dispose runs before subscribing, and with a null argument the method only disposes. Call it
    /// before InitializeTree so the handler is attached to the tree that is about to be shown.
    /// </summary>
    public void AssignCallback(Action<FoldoutController.Row> onRowDoubleClicked = null)
    {
        Dispose();

        if (onRowDoubleClicked != null)
            OnRowDoubleClicked += onRowDoubleClicked;

    }


    public void InitializeTree()
    {

        // The root row labelled Scenes. Every row below is created with a parent and its result
        // discarded, so each row is reached only through the parent given to its constructor.
        FoldoutController.Row tree = new FoldoutController.Row("Scenes");

        foreach (GaldaNex.Scene scene in IVE_Main.manager.GetScenes())
        {
            FoldoutController.Row scenes = new FoldoutController.Row(scene.id, tree);
            // Each category row exists only when its list has entries. Its loop below runs only
            // over that same list, so a null parent is never passed. For example, a scene with 2
            // views and no splines gets a Views row with 2 children and no Splines row.
            FoldoutController.Row objects3d = scene.object3dList.Count > 0 ? new FoldoutController.Row("Objects3d", scenes) : null;
            FoldoutController.Row views = scene.viewList.Count > 0 ? new FoldoutController.Row("Views", scenes) : null;
            FoldoutController.Row carousels = scene.carouselList.Count > 0 ? new FoldoutController.Row("Carousels", scenes) : null;
            FoldoutController.Row timelines = scene.Timelines.Count > 0 ? new FoldoutController.Row("Timelines", scenes) : null;
            FoldoutController.Row splines = scene.Splines.Count > 0 ? new FoldoutController.Row("Splines", scenes) : null;
            FoldoutController.Row performers = scene.performers.Count > 0 ? new FoldoutController.Row("Performers", scenes) : null;
            // Takes the first chart data whose scene id matches. The Charts row needs both a match
            // and at least one cluster, and the guarded loop below relies on the same condition.
            BelneTec.ChartData data = IVE_MainChart.ChartDataManager.ChartData.Find(x => x.Scene.id == scene.id);
            FoldoutController.Row cluster = data != null && data.Cluster.Count > 0 ? new FoldoutController.Row("Charts", scenes) : null;


            foreach (GaldaNex.Carousel carousel in scene.carouselList)
            {
                FoldoutController.Row row = new FoldoutController.Row(carousel.id, carousels);
                {
                    foreach (GaldaNex.Item item in carousel.itemList)
                        new FoldoutController.Row(item.id, row);
                }
            }

            foreach (GaldaNex.View view in scene.viewList)
                new FoldoutController.Row(view.id, views);

            foreach (GaldaNex.Item object3d in scene.object3dList)
                new FoldoutController.Row(object3d.id, objects3d);


            // Performer rows are labelled by name and chart rows by Name; every other row uses the
            // object's id.
            foreach (GaldaNex.PerformerSettings performer in scene.performers)
                new FoldoutController.Row(performer.name, performers);

            foreach (GaldaNex.Timeline timeline in scene.Timelines)
                new FoldoutController.Row(timeline.id, timelines);

            foreach (GaldaNex.Spline spline in scene.Splines)
                new FoldoutController.Row(spline.id, splines);

            if (data != null)
            {
                foreach (BelneTec.Cluster chart in data.Cluster)
                    new FoldoutController.Row(chart.Name, cluster);
            }

        }



        Initialize(tree);
    }





    public override void Dispose()
    {
        base.Dispose();
    }
}
