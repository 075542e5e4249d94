/*
 * Drives a scene object (the main camera, a shared "Sphere" marker or a named scene object) along
 * a BezierSpline built from the editable Points list, aims it at a look-at target, and saves the
 * settings as XML. The constructor or Init first resolves Obj and the look-at target.
 * CreateAndUpdate then finds or creates the BezierSpline GameObject under SplineParent, sets its
 * loop flag from the mode and path type, and copies Points into it. The point-editing methods
 * change Points and rebuild through Update. CreateCircle and UpdateCircle only rewrite Points, so
 * Update must follow before the BezierSpline reflects them. During playback, Position takes a
 * normalized time and LookAt then sets the object's rotation.
 */
using BezierSolution;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    // All data in spline timeline type
    // Spline is pre-made (props/scripts/mc/splines)
    public class Spline : ITimelineType
    {
        // id - id of timeline type
        public string id = "";
        // item - ScenaFile.Item
        public string item = "";

        /// <summary>
        /// Length in seconds. PointTime scales NormalizedTime by it, and SetElement writes it as
        /// "time" with one decimal.
        /// </summary>
        public float duration;
        public SplineLookAtMode lookAtMode;
        /// <summary>
        /// Saved names of the look-at spline and object. Init resolves them into LookAtSpline and
        /// LookAtObject. In FixedPoint mode lookAtSpline holds GetVirtual.
        /// </summary>
        public string lookAtSpline = "";
        public string lookAtObject = "";
        /// <summary>
        /// Target for FixedPoint mode. In Object mode it is written as "offset" when non-zero, and
        /// LookAt uses it as the target when LookAtObject is missing.
        /// </summary>
        public Vector3 lookAtPoint = Vector3.zero;

        /// <summary>
        /// Together with pathType, this decides spline.loop in SetLoop.
        /// </summary>
        public SplineMode splineMode = SplineMode.ONCE;
        public SplineSpeedMode speed;
        /// <summary>
        /// Mirrors spline.loop after SetLoop. It only decides the loop for non-circle paths whose
        /// mode is neither ONCE nor LOOP.
        /// </summary>
        public bool closed;
        public int laps = 1;

        /// <summary>
        /// Runtime references that are not serialized: the moved object, the look-at marker or
        /// object, the path, and the look-at path.
        /// </summary>
        public Transform Obj;
        public Transform LookAtObject;
        public BezierSpline spline;
        public BezierSpline LookAtSpline;

        /// <summary>
        /// The comparison is case-insensitive, so "Camera" and "CAMERA" both select the main camera
        /// in Init.
        /// </summary>
        public bool IsCamera => item.ToLower() == "camera";
        public bool IsVirtual => item.ToLower() == GetVirtual;
        public static string GetVirtual => "_virtual_";
        public string LookAtSplineName => id + "LookAt";
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is FixedPoint, or Spline mode with a resolved
        /// LookAtSpline.
        /// </summary>
        public bool HasVirtualLookAt => lookAtMode == SplineLookAtMode.FixedPoint || lookAtMode == SplineLookAtMode.Spline && LookAtSpline != null;

        public List<Place> Points = new List<Place>();
        /// <summary>
        /// One entry per point, plus one extra entry when the spline loops. Update rebuilds it.
        /// </summary>
        public List<float> NormalizedTime = new List<float>();

        /// <summary>
        /// Circle settings, read by CreateCircle and UpdateCircle and written to XML only for
        /// Circle paths.
        /// </summary>
        public SplinePath pathType = SplinePath.Free;
        public Vector3 pathCenter = Vector3.zero;
        public float pathRadius = 2f;

        public bool playing = false;
        public bool playingForward = true; // sometimes use for playing splines in reverse order (currently - only for looping)
        public int currentLap = 0;
        public float currentTime = 0f;

        /// <summary>
        /// Transform under which Create searches for and creates BezierSpline GameObjects.
        /// </summary>
        private Transform SplineParent;

        public Spline()
        {

        }

        /// <summary>
        /// Seeds two points from the object's current pose so that IsValid passes, then builds the
        /// spline. Camera.main must exist.
        /// </summary>
        public Spline(string id, string item, Transform splineObj, Transform parent)
        {
            this.id = id;
            this.item = item;
            Obj = splineObj;

            Place[] start = new Place[] { new Place(), new Place() };
            start[0].SetFrom(Obj, false);
            start[1].SetFrom(Obj, false);
            // A camera would sit on its own path, so both points go 4 units in front of it, 2 left
            // and 2 right. For other objects the second point is offset 2 units along the camera's
            // right.
            if (Obj == Camera.main.transform)
            {
                start[0].pos += Obj.forward * 4f - Obj.right * 2f;
                start[1].pos += Obj.forward * 4f + Obj.right * 2f;
            }
            else {
                start[1].pos += Camera.main.transform.right * 2f;
            }
            Points.Add(start[0]);
            Points.Add(start[1]);

            SplineParent = parent;
            CreateAndUpdate();
        }

        /// <summary>
        /// Resolves Obj from item and the look-at target from the saved names, then builds the
        /// spline under the scene's spline container. If no object named item is found, Obj keeps
        /// its previous value, and a null Obj makes Create and Update do nothing.
        /// </summary>
        public void Init(Scene parentScene)
        {
            if (IsCamera)
            {
                Obj = Camera.main.transform;
            }
            else if (IsVirtual)
            {
                Obj = IVE_Main.SplineObjects.Find("Sphere");
            }
            else
            {
                GameObject go = parentScene.Find(item, out GameObject _, out string _);
                if (go != null)
                {
                    Obj = go.transform;
                }
            }

            switch(lookAtMode)
            {
                // These modes need no target object. SetLookAtType also clears the stored names,
                // and FixedPoint sets lookAtSpline to GetVirtual.
                case SplineLookAtMode.None:
                case SplineLookAtMode.FixedPoint:
                    SetLookAtType(lookAtMode);
                    break;
                case SplineLookAtMode.Spline:
                    Spline s = parentScene.Splines.Find(x => x.id == lookAtSpline);
                    if(s != null)
                    {
                        // The referenced spline is initialised first, so that its Obj and
                        // BezierSpline exist before SetLookAtType reads s.spline. If no spline has
                        // that id, the mode stays Spline with no LookAtSpline, and LookAt then
                        // falls back to the path's own rotation.
                        s.Init(parentScene);
                        SetLookAtType(lookAtMode, s);
                    }
                    break;
                case SplineLookAtMode.Object:
                    GameObject go = parentScene.Find(lookAtObject, out GameObject _, out string _);
                    if(go != null)
                    {
                        SetLookAtType(lookAtMode, go, lookAtObject);
                    }
                    break;
            }

            SplineParent = parentScene.Spline.transform;
            CreateAndUpdate();
        }

        // circle path properties
        public void CreateCircle(bool setProperties)
        { 
            Points.Clear();

            float angle = 180f;
            float dirAngle = angle;
            float angleDelta = (float)(2f * System.Math.PI / 4f);
            float yDir = 0f;
            float yDelta = 360f / 4f;

            while (dirAngle < 2f * Mathf.PI + angle)
            {
                Place point = new Place();
                point.pos = pathCenter + new Vector3(Mathf.Sin(dirAngle), 0, Mathf.Cos(dirAngle)) * pathRadius;
                point.rot.y = yDir;
                Points.Add(point);

                dirAngle += angleDelta;
                yDir += yDelta;
                yDir %= 360f;
            }

            // Turns the points into a looping circle that faces its center. Update is not called
            // here.
            if (setProperties)
            {
                pathType = SplinePath.Circle;
                splineMode = SplineMode.LOOP;
                lookAtMode = SplineLookAtMode.FixedPoint;
                lookAtPoint = pathCenter;
                SetLookAtType(lookAtMode);
            }
        }

        // update circle points
        public void UpdateCircle(float startAngle = 180f)
        {
            float angle = startAngle;
            float dirAngle = angle;
            float angleDelta = (float)(2f * System.Math.PI / 4f);

            for(int i = 0; i<Points.Count; i++)
            {
                Points[i].pos = pathCenter + new Vector3(Mathf.Sin(dirAngle), 0, Mathf.Cos(dirAngle)) * pathRadius;
                dirAngle += angleDelta;
            }
        }

        /// <summary>
        /// The order matters. SetLoop returns early without a spline, and Update reads spline.loop
        /// to size NormalizedTime.
        /// </summary>
        public void CreateAndUpdate()
        {
            Create(ref spline, id);
            SetLoop();
            Update();
        }

        /// <summary>
        /// Acts only when s is missing (Unity's bool check on the component) and this instance is
        /// valid. It reuses a child of SplineParent with the given name if that child has a
        /// BezierSpline. Otherwise it creates a new one, placed at the scene root when SplineParent
        /// is null. Because s is passed by ref, this can fill spline, LookAtSpline or another
        /// Spline's field.
        /// </summary>
        private void Create(ref BezierSpline s, string name)
        {
            if (!s)
            {
                if(IsValid())
                {
                    if (SplineParent)
                    {
                        Transform t = SplineParent.Find(name);

                        if (t)
                        {
                            s = t.GetComponent<BezierSpline>();

                            if (s)
                            {
                                return;
                            }
                        }
                    }

                    GameObject go = new GameObject(name);
                    go.transform.SetParent(SplineParent);
                    s = go.AddComponent<BezierSpline>();
                    // Smooth1 and automatic normals hand control-handle and normal computation to
                    // BezierSolution.
                    s.autoConstructMode = SplineAutoConstructMode.Smooth1;
                    s.autoCalculateNormals = true;
                }
            }
        }

        // set loop with check of path type and mode
        public void SetLoop()
        {
            if (spline == null)
            {
                return;
            }

            // A circle or LOOP mode forces a loop and ONCE forbids one. Any other mode keeps the
            // stored closed flag, and closed is then synced back to the result.
            if (pathType == SplinePath.Circle || splineMode == SplineMode.LOOP)
            {
                spline.loop = true;
            }
            else if (splineMode == SplineMode.ONCE)
            {
                spline.loop = false;
            }
            else
            {
                spline.loop = closed;
            }
            closed = spline.loop;
        }

        /// <summary>
        /// All targets are cleared first, so no stale reference survives a mode change. None ends
        /// with every target empty.
        /// </summary>
        public void SetLookAtType(SplineLookAtMode stt, object lookAt = null, string name = null)
        {
            lookAtSpline = lookAtObject = "";
            LookAtObject = null;
            LookAtSpline = null;

            lookAtMode = stt;
            switch (lookAtMode)
            {
                case SplineLookAtMode.FixedPoint:
                    lookAtSpline = GetVirtual;
                    LookAtObject = IVE_Main.SplineObjects.Find("Sphere");
                    break;
                case SplineLookAtMode.Spline:
                    Spline s = lookAt as Spline;
                    if (s != null)
                    {
                        LookAtObject = IVE_Main.SplineObjects.Find("Sphere");

                        // Create runs on this instance, so the target's BezierSpline is built
                        // under this SplineParent and only if this spline is valid. SetLoop and
                        // Update then run on the target.
                        if (!s.spline)
                        {
                            Create(ref s.spline, s.id);
                            s.SetLoop();
                            s.Update();
                        }

                        LookAtSpline = s.spline;
                        lookAtSpline = s.id;
                    }
                    break;
                case SplineLookAtMode.Object:
                    GameObject go = lookAt as GameObject;
                    if (go != null)
                    {
                        LookAtObject = go.transform;
                        // A passed name overrides go.name, so the saved name matches the key that
                        // Init searches with.
                        lookAtObject = name == null ? go.name : name;
                    }
                    break;
            }
        }

        /// <summary>
        /// The index is clamped to [0, Count], so the default int.MaxValue appends. When the second
        /// point arrives the spline becomes valid, so Create is attempted then. Update rebuilds the
        /// path.
        /// </summary>
        public void AddPoint(Place point, int index = int.MaxValue)
        {
            index = Mathf.Clamp(index, 0, Points.Count);

            if (index < Points.Count)
            {
                Points.Insert(index, point);
            }
            else
            {
                Points.Add(point);
            }

            if(Points.Count == 2)
            {
                Create(ref spline, id);
            }
            Update();
        }

        /// <summary>
        /// Expects at least two points. After the last point it extrapolates: with the last two at
        /// (2,0,0) and (4,0,0), the new point is 4 − (2 − 4) = (6,0,0). In the middle it takes the
        /// midpoint, so (0,0,0) and (2,0,0) give (1,0,0). Euler rotations are treated the same way
        /// componentwise.
        /// </summary>
        public void InsertPointAfter(int index)
        {
            index = Mathf.Clamp(index, 0, Points.Count - 1);

            // create point and lerp to last place by time indent
            Place newPoint = new Place();

            // last place in spline
            if(index == Points.Count - 1)
            {
                newPoint.CopyFrom(Points[Points.Count - 1]);
                newPoint.pos -= Points[Points.Count - 2].pos - Points[Points.Count - 1].pos;
                newPoint.rot -= Points[Points.Count - 2].rot - Points[Points.Count - 1].rot;
            }
            else
            {
                // middle of spline
                newPoint.CopyFrom(Points[index]);
                newPoint.pos -= (Points[index].pos - Points[index + 1].pos) * 0.5f;
                newPoint.rot -= (Points[index].rot - Points[index + 1].rot) * 0.5f;
            }

            AddPoint(newPoint, index + 1);
        }

        /// <summary>
        /// An out-of-range index is clamped and removes the nearest end. If fewer than two points
        /// remain, Update returns early and the BezierSpline keeps its old shape.
        /// </summary>
        public void RemovePointAt(int index)
        {
            index = Mathf.Clamp(index, 0, Points.Count - 1);

            Points.RemoveAt(index);
            Update();
        }

        /// <summary>
        /// Uses the average of the points, so (0,0,0) and (2,0,4) give (1,0,2). With no points it
        /// falls back to 4 units in front of the main camera.
        /// </summary>
        public void InitLookAtPoint()
        {
            if (Points.Count == 0)
            {
                lookAtPoint = Camera.main.transform.position + Camera.main.transform.forward * 4f;
            }
            else
            {
                lookAtPoint = Vector3.zero;

                foreach (Place p in Points)
                {
                    lookAtPoint += p.pos;
                }
                lookAtPoint /= Points.Count;
            }
        }

        public void Update()
        {
            if (!IsValid() || spline == null)
            {
                return;
            }

            // Resizes the BezierSpline to the point count and copies each position and Euler
            // rotation into it.
            spline.Initialize(Points.Count);

            for (int i = 0; i < Points.Count; i++)
            {
                spline[i].position = Points[i].pos;
                spline[i].rotation = Quaternion.Euler(Points[i].rot);
            }
            
            // A loop adds a closing segment back to the first point. Three points give 0, 0.5, 1,
            // and when looped they give 0, 1/3, 2/3, 1.
            int splinePnts = Points.Count;
            if(spline.loop)
            {
                splinePnts++;
            }

            NormalizedTime = new List<float>();
            for(int i = 0; i < splinePnts; i++)
            {
                NormalizedTime.Add((float)i / (float)(splinePnts - 1));
            }

            spline.Refresh();
        }

        // check if spline can work
        public bool IsValid()
        {
            return Obj != null && Points.Count >= 2;
        }

        // look at target by normalized spline position
        public void LookAt(float t)
        {
            if (lookAtMode == SplineLookAtMode.Spline)
            {
                if (LookAtSpline != null && LookAtObject != null)
                {
                    LookAtObject.position = LookAtSpline.GetPoint(t);
                    Obj.LookAt(LookAtObject.position);
                }
                else if (spline)
                {
                    Obj.rotation = spline.GetRotation(t);
                }
            }
            else if(lookAtMode == SplineLookAtMode.FixedPoint)
            {
                Obj.LookAt(lookAtPoint);
            }
            else if(lookAtMode == SplineLookAtMode.Object)
            {
                if(LookAtObject)
                {
                    Obj.LookAt(LookAtObject.position);
                }
                else
                {
                    Obj.LookAt(lookAtPoint);
                }
            }
            else if (spline)
            {
                Obj.rotation = spline.GetRotation(t);
            }
        }

        /// <summary>
        /// Looks at the point's time. Indexes outside NormalizedTime are ignored.
        /// </summary>
        public void LookAt(int index)
        {
            if (index < 0 || index >= NormalizedTime.Count)
            {
                return;
            }

            LookAt(NormalizedTime[index]);
        }

        /// <summary>
        /// Returns -1 for an invalid index. With duration 10 and three non-looped points, the times
        /// are 0, 5 and 10.
        /// </summary>
        public float PointTime(int index)
        {
            if (index < 0 || index >= NormalizedTime.Count)
            {
                return -1f;
            }

            // normalized time in seconds (0.0 - duration)
            return NormalizedTime[index] * duration;
        }

        // get near point index to selected time
        public int GetNearIndexToTime(float time)
        {
            // Scans only real point indexes, not the extra loop entry. Because the comparison is
            // strict, a tie keeps the earlier index. With times 0, 5, 10 and time 6, index 1 wins
            // (distance 1 against 4).
            float dist = Mathf.Abs(PointTime(0) - time);
            int index = 0;
            for (int i = 1; i < Points.Count; i++)
            {
                float _dist = Mathf.Abs(PointTime(i) - time);

                // equals to find near index
                if (_dist < dist)
                {
                    dist = _dist;
                    index = i;
                }
            }

            return index;
        }

        // set position (and rotation) of object to first point
        public void Reset()
        {
            Position(0f);
        }

        // t - normalized time(0.0 - 1.0)
        public void Position(float t)
        {
            if (!IsValid())
            {
                return;
            }

            Obj.position = spline.GetPoint(t);
            LookAt(t);
        }
        
        // t - normalized time(0.0 - 1.0)
        public void Position(ref float t, float speed)
        {
            if (!IsValid())
            {
                return;
            }

            Obj.position = spline.MoveAlongSpline(ref t, speed, 3);
            LookAt(t);
        }

        // ITimelineType interface methods
        public XElement GetElement()
        {
            XElement element = new XElement("spline");
            SetElement(element);
            return element;
        }

        public void SetElement(XElement e)
        {
            // Clears children and attributes, so the same element can be rewritten. A virtual
            // spline stores only id, item and path.
            e.RemoveAll();
            e.Attributes().Remove();
            e.Add(new XAttribute("id", id));
            e.Add(new XAttribute("item", item));

            if (!IsVirtual)
            {
                // The invariant culture keeps a dot as the decimal sign, and "0.0" rounds 2.46 to
                // "2.5".
                e.Add(new XAttribute("time", duration.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)));
                e.Add(new XAttribute("mode", splineMode.ToString()));
                e.Add(new XAttribute("speed", speed.ToString()));
                e.Add(new XAttribute("loop", closed));
                e.Add(new XAttribute("laps", laps.ToString()));

                XElement lookAt = new XElement("lookAt");
                lookAt.Add(new XAttribute("mode", lookAtMode.ToString()));
                switch (lookAtMode)
                {
                    case SplineLookAtMode.FixedPoint:
                        lookAt.Add(new XAttribute("point", lookAtPoint.ToString("F3")));
                        break;
                    case SplineLookAtMode.Spline:
                        lookAt.Add(new XAttribute("spline", lookAtSpline));
                        break;
                    case SplineLookAtMode.Object:
                        lookAt.Add(new XAttribute("object", lookAtObject));
                        if(lookAtPoint != Vector3.zero)
                        {
                            // offset
                            lookAt.Add(new XAttribute("offset", lookAtPoint.ToString("F3")));
                        }
                        break;
                }

                e.Add(lookAt);
            }

            // path
            XElement path = new XElement("path");
            path.Add(new XAttribute("type", pathType.ToString()));
            if (pathType == SplinePath.Circle)
            {
                path.Add(new XAttribute("center", pathCenter.ToString("F3")));
                path.Add(new XAttribute("radius", pathRadius.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)));
            }

            // Point positions are requested from Place.GetElement only for non-virtual Free paths.
            // Circle points can be rebuilt from center and radius.
            bool pos = !IsVirtual && pathType == SplinePath.Free;

            for (int i = 0; i < Points.Count; i++)
            {
                XElement pnt = new XElement("point");
                Points[i].GetElement(pnt, pos, false);
                path.Add(pnt);
            }

            e.Add(path);
        }

        // copy from other spline
        public void CopyFrom(Spline other)
        {
            id = other.id;
            Obj = other.Obj;
            LookAtObject = other.LookAtObject;
            item = other.item;
            duration = other.duration;
            lookAtMode = other.lookAtMode;
            splineMode = other.splineMode;
            speed = other.speed;
            closed = other.closed;
            laps = other.laps;
            lookAtSpline = other.lookAtSpline;
            lookAtPoint = other.lookAtPoint;
            lookAtObject = other.lookAtObject;
            pathType = other.pathType;
            pathCenter = other.pathCenter;
            pathRadius = other.pathRadius;

            Points.Clear();
            foreach (Place p in other.Points)
            {
                Place _p = new Place();
                _p.CopyFrom(p);
                Points.Add(_p);
            }

            CreateAndUpdate();
            CreateLookAtSpline(other.LookAtSpline, SplineParent);

        }

        /// <summary>
        /// SplineParent is swapped to parent for the duration of Create and then restored.
        /// LookAtSpline is nulled first so that Create finds or builds one named after the source.
        /// Only positions are copied, not rotations. With a null source, LookAtSpline stays null
        /// and the saved name is left alone.
        /// </summary>
        public void CreateLookAtSpline(BezierSpline spline, Transform parent)
        {
            Transform _parent = SplineParent;
            SplineParent = parent;
            LookAtSpline = null;

            if (spline && IsValid())
            {
                Create(ref LookAtSpline, spline.name);
                LookAtSpline.Initialize(spline.Count);
                for (int i = 0; i < spline.Count; i++)
                {
                    LookAtSpline[i].position = spline[i].position;
                }

                LookAtSpline.loop = spline.loop;
                lookAtSpline = spline.name;
                LookAtObject = IVE_Main.SplineObjects.Find("Sphere");
            }
            SplineParent = _parent;
        }

        // override Object methods
        public override bool Equals(object obj)
        {
            Spline _spline = obj as Spline;

            if (_spline == null)
            {
                return false;
            }

            if (id != _spline.id ||
                item != _spline.item ||
                lookAtSpline != _spline.lookAtSpline ||
                lookAtPoint != _spline.lookAtPoint ||
                lookAtObject != _spline.lookAtObject ||
                lookAtMode != _spline.lookAtMode ||
                speed != _spline.speed ||
                splineMode != _spline.splineMode ||
                closed != _spline.closed ||
                laps != _spline.laps ||
                LookAtObject != _spline.LookAtObject ||
                !Mathf.Approximately(duration, _spline.duration))
            {
                return false;
            }

            if(Points.Count != _spline.Points.Count)
            {
                return false;
            }

            for(int i = 0; i< Points.Count; i++)
            {
                if(!Points[i].Equals(_spline.Points[i]))
                { 
                    return false;
                }
            }

            if(!LookAtSpline && _spline.LookAtSpline)
            {
                return false;
            }

            if(LookAtSpline && _spline.LookAtSpline)
            {
                if(LookAtSpline.Count != _spline.LookAtSpline.Count)
                {
                    return false;
                }

                for(int i = 0; i < LookAtSpline.Count; i++)
                {
                    if(LookAtSpline[i].position != _spline.LookAtSpline[i].position)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
