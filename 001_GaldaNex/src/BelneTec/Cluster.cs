/*
 * Holds one cluster of stands: the chart settings, the per-point data in Point and the live
 * InfoStand objects in Stands, which are matched to Point by index. Init spawns the cluster prefab
 * and finds its title text. InitChart then builds each stand from a StandPoint and appends it, and
 * SetPosition parents the stands under the cluster object and lays them out. Update pushes format,
 * font and scale to every stand, places the cluster, lays out the visible stands in a centred row
 * and fits the title above the tallest title. MoveStand, ResetScore and CopyFrom all rely on
 * Stands and Point sharing one order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelneTec
{
    public class Cluster : StandDataSet
    {
        public GraphSetting GraphSetting = new GraphSetting();
        public PieSetting PieSetting = new PieSetting();
        public BarSetting BarSetting = new BarSetting();

        public List<Category> LegendCategories = new List<Category>();
        public IveLabel IveLabel = new IveLabel();
        public List<IveLabelCategory> IveLabelCategories = new List<IveLabelCategory>();

        /// <summary>
        /// Built in both constructors from Type as it stands then; neither base constructor assigns
        /// Type, so it holds the field's default value.
        /// </summary>
        public ItemLabel ItemLabel;

        public List<InfoStand> Stands { get; protected set; } = new List<InfoStand>();

        public CommonAxis CommonAxis = new CommonAxis();
        public Axis Horizontal = new Axis();
        public Axis Vertical = new Axis();

        /// <summary>
        /// Source data for the stands: entry i describes Stands[i] when InitChart was called in
        /// Point order, and ResetScore and MoveStand index both lists together.
        /// </summary>
        public List<StandPoint> Point = new List<StandPoint>();
        /// <summary>
        /// Distinct subtypes gathered from Point by Init; duplicates are detected through
        /// SubType.Equals, which compares only the two indices.
        /// </summary>
        public List<SubType> ListOfSubType = new List<SubType>();

        /// <summary>
        /// When set, layout and title sizing order the visible stands by Value, highest first.
        /// </summary>
        public bool Rising;
        public float ExtraSpace;
        private TextMeshPro textMeshPro;
        /// <summary>
        /// When true, each stand's own Offset is added to its computed slot in the row.
        /// </summary>
        public bool Offset = true;
        public Legend Legend = new Legend();

        public Cluster() : base()
        {
            ItemLabel = new ItemLabel(Type);
        }
        public Cluster(string name) : base(name)
        {
            ItemLabel = new ItemLabel(Type);
        }

        /// <summary>
        /// Settings and categories get their own copies, but Point, ListOfSubType and Stands are
        /// new lists holding the same element objects, and the GameObject and title text are
        /// shared, so Clear on either cluster destroys the object both refer to.
        /// </summary>
        public void CopyFrom(Cluster other)
        {
            base.CopyFrom(other);
            GraphSetting.CopyFrom(other.GraphSetting);
            BarSetting.CopyFrom(other.BarSetting);
            PieSetting.CopyFrom(other.PieSetting);
            Legend.CopyFrom(other.Legend);
            ItemLabel.CopyFrom(other.ItemLabel);
            IveLabel.CopyFrom(other.IveLabel);
            LegendCategories = new List<Category>();
            IveLabelCategories = new List<IveLabelCategory>();
            // Both category lists are read with the same i, so other.IveLabelCategories must have
            // at least as many entries as other.LegendCategories.
            for (int i = 0; i < other.LegendCategories.Count; i++)
            {
                LegendCategories.Add(other.LegendCategories[i].DeepCopy());
                IveLabelCategories.Add(other.IveLabelCategories[i].DeepCopy());
            }
            Point = new List<StandPoint>(other.Point);
            ListOfSubType = new List<SubType>(other.ListOfSubType);
            Stands = new List<InfoStand>(other.Stands);
            textMeshPro = other.textMeshPro;
            Rising = other.Rising;
            Offset = other.Offset;
            ExtraSpace = other.ExtraSpace;
        }

        /// <summary>
        /// The lists are only emptied; stands that SetPosition parented under Go are destroyed
        /// along with it.
        /// </summary>
        public void Clear()
        {
            Stands.Clear();
            Point.Clear();
            ListOfSubType.Clear();
            UnityEngine.Object.DestroyImmediate(Go);
        }

        public void Reset()
        {
            foreach (InfoStand p in Stands)
                p.Reset();
        }

        /// <summary>
        /// Restores each stand's Score from the Point entry at the same index, so Point must have
        /// at least as many entries as Stands.
        /// </summary>
        public void ResetScore()
        {
            for (int i = 0; i < Stands.Count; i++)
                Stands[i].Score = Point[i].Score;
        }

        /// <summary>
        /// Must run before Update, UpdateText or EnableTitle, since those use the title text found
        /// here. If the instantiated object is not a GameObject, the cast leaves Go null and the
        /// method returns before touching the title.
        /// </summary>
        public void Init()
        {
            Go = UnityEngine.Object.Instantiate(Resources.Load("Cluster", typeof(GameObject))) as GameObject;
            if (Go == null) return;
            Go.SetActive(false);
            Go.name = Name;
            Go.transform.position = Position;
            // Expects the prefab to have a child named Descrizione that carries a TextMeshPro
            // component.
            textMeshPro = Go.transform.Find("Descrizione").GetComponent<TextMeshPro>();
            UpdateFont();

            // Only subtypes whose cluster and point indices are both non-negative are kept.
            foreach (StandPoint p in Point)
                if (p.SubType.Is() && !ListOfSubType.Contains(p.SubType))
                    ListOfSubType.Add(p.SubType);
        }

        public void UpdatePosition()
        {
            UpdatePosition(Stands);
            UpdateText();
        }

        /// <summary>
        /// Only active stands take part. They are laid out left to right in list order along local
        /// x, centred on zero, with spacing Step (or 2 × Scale when Step is 0 or less) plus
        /// ExtraSpace. With step 2, four stands start at -2·2 + 1 = -3 and land at -3, -1, 1, 3;
        /// three start at -2·1 = -2 and land at -2, 0, 2.
        /// </summary>
        public void UpdatePosition(List<InfoStand> stands)
        {
            List<InfoStand> list = stands.FindAll(x => x.transform.gameObject.activeSelf);
            if (list.Count == 0) return;
            if (Rising)
            {
                // Ascending sort followed by Reverse puts the highest Value first.
                list = list.OrderBy(o => o.Value).ToList();
                list.Reverse();
            }

            float step = StandFormat.Step > 0 ? StandFormat.Step : 2f * Scale;
            step += ExtraSpace;
            float x_pos = list.Count % 2 == 0 ? -step * (list.Count / 2) + (step / 2) : -step * (list.Count / 2);
            foreach (InfoStand p in list)
            {
                p.transform.localPosition = new Vector3(x_pos, 0, 0);
                if (Offset)
                    p.transform.localPosition += p.Offset;
                x_pos += step;
            }
        }

        /// <summary>
        /// Stands get their format and scale before layout, and the cluster is placed before
        /// UpdatePosition, so the title is measured against current world positions. Only the Y
        /// part of Rotation is applied.
        /// </summary>
        public void Update()
        {
            UpdateStands();
            UpdateFont();

            if(Go)
                Go.transform.SetPositionAndRotation(Position, Quaternion.Euler(0, Rotation.y, 0));

            UpdatePosition();
        }

        private void UpdateStands()
        {
            foreach (InfoStand p in Stands)
                if (p)
                {
                    UpdateStand(p);
                    // Scale goes on each stand's parent transform, which after SetPosition is Go
                    // itself.
                    p.transform.parent.localScale = Scale * Vector3.one;
                }
        }

        private void UpdateStand(InfoStand p)
        {
            if (!p) return;
            p.UpdateFont();
            p.StandFormat.CopyFrom(StandFormat);
            p.SetEccentricity();
        }

        private void UpdateFont()
        {
            textMeshPro.text = Title;
            Utils.TMPstyle(textMeshPro, Font);
        }

        /// <summary>
        /// Builds one stand from a point and appends it to Stands, so calling this in Point order
        /// keeps the two lists aligned by index. The format is pushed before the point values are
        /// copied, ScoreText is set before SetValue, and Reset runs last.
        /// </summary>
        public void InitChart(InfoStand p, StandPoint point, bool LookAtCamera)
        {
            p.Init();
            p.LookAtCamera = LookAtCamera;
            p.AutoUpdate = false;
            p.Font.CopyFrom(point.Font);
            p.UpdateFont();
            UpdateStand(p);

            p.Offset = point.Offset;
            p.Title = point.Title;
            p.SubType = point.SubType;
            p.ScoreText = point.Score.ToString();
            p.SetValue();
            p.Color = point.Color;
            p.SetImage(point.FromLink());

            p.Reset();
            Stands.Add(p);
        }

        /// <summary>
        /// Needs Go from Init; does nothing when Stands is empty.
        /// </summary>
        public void SetPosition()
        {
            if (Stands.Count == 0) return;

            foreach (InfoStand p in Stands)
                p.transform.SetParent(Go.transform);

            UpdatePosition();
        }

        public void EnableTitle(bool mode)
        {
            textMeshPro.enabled = mode;
        }

        public void EnableAll(bool mode)
        {
            foreach (InfoStand p in Stands)
                if (p && p.gameObject)
                    p.gameObject.SetActive(mode);
        }

        /// <summary>
        /// Shows the stands whose SubType indices match, hides every other stand and returns the
        /// shown ones.
        /// </summary>
        public List<InfoStand> EnableSubType(SubType subtype)
        {
            List<InfoStand> vis = SubType(subtype);
            foreach (InfoStand p in vis)
                p.gameObject.SetActive(true);

            foreach (InfoStand p in NotSubType(subtype))
                p.gameObject.SetActive(false);
            return vis;
        }

        /// <summary>
        /// Called only from UpdateText after it has found at least one active stand, so Stands is
        /// not empty here. Go's scale is set to one for the measurement and then put back. Every
        /// stand, hidden ones included, is measured: its world y plus its title's y, a margin of
        /// 0.1 × its y scale, and the title's preferred height in world units. The highest total
        /// wins and is then made relative to the cluster's Position.y and the winner's y.
        /// </summary>
        private InfoStand GetMaxRect(out float heightMax)
        {
            Vector3 scale = Go.transform.localScale;
            Go.transform.localScale = Vector3.one;

            heightMax = float.MinValue;
            InfoStand heightMaxObj = null;
            foreach (var p in Stands)
            {
                float height = p.transform.position.y + p.TitoloText.rectTransform.position.y + p.transform.localScale.y * .1f + p.TitoloText.preferredHeight * p.TitoloText.rectTransform.localScale.y * p.transform.localScale.y;
                if (height > heightMax)
                {
                    heightMaxObj = p;
                    heightMax = height;
                }
            }
            heightMax -= (Position.y + heightMaxObj.transform.position.y);
            Go.transform.localScale = scale;
            return heightMaxObj;
        }

        /// <summary>
        /// Gives the title the width spanned by the visible row and the height of the tallest
        /// stand's title rect, and places it at the height found by GetMaxRect.
        /// </summary>
        public void UpdateText()
        {
            List<InfoStand> list = Stands.FindAll(x => x.transform.gameObject.activeSelf);
            if (list.Count == 0) return;

            if (Rising)
            {
                list = list.OrderBy(o => o.Value).ToList();
                list.Reverse();
            }

            InfoStand heightMaxObj = GetMaxRect(out float heightMax);

            RectTransform r = heightMaxObj.TitoloText.rectTransform;
            RectTransform point = list[0].TitoloText.rectTransform;
            RectTransform lastPoint = list[list.Count - 1].TitoloText.rectTransform;

            // Rotation is cleared while world x is read, so the span is measured along the row; it
            // is then restored to the Y-only rotation.
            Go.transform.rotation = Quaternion.identity;
            // The span runs from the left edge of the first visible title to the right edge of the
            // last, with world x divided by Scale × the title's x scale to turn it into
            // title-local units.
            float width = list[list.Count - 1].transform.position.x / (Scale * lastPoint.localScale.x) + lastPoint.sizeDelta.x / 2 - (list[0].transform.position.x / (Scale * point.localScale.x) - point.sizeDelta.x / 2);
            Go.transform.rotation = Quaternion.Euler(0, Rotation.y, 0);

            textMeshPro.rectTransform.localScale = Vector3.Scale(r.localScale, heightMaxObj.transform.localScale);
            textMeshPro.rectTransform.sizeDelta = new Vector3(Mathf.Abs(width), r.sizeDelta.y);
            textMeshPro.rectTransform.localPosition = new Vector3(0, heightMax, 0);
        }

        public InfoStand GetStand(string Title)
        {
            return Stands.Find(x => x.Title == Title);
        }

        /// <summary>
        /// Swaps the named stand with its left or right neighbour, wrapping at the ends, and
        /// returns the new index. It returns -1 when there are fewer than two stands or no title
        /// matches. For example, with three stands, moving index 0 left targets index 2 and returns
        /// 2.
        /// </summary>
        public int MoveStand(string Title, bool left = true)
        {
            if (Stands.Count <= 1)
                return -1;

            int index = Stands.FindIndex(x => x.Title == Title);
            if (index < 0)
                return -1;

            int prev = index;
            int next;
            if (left)
            {
                next = prev - 1;
                if (next < 0)
                    next = Stands.Count - 1;
            }
            else
            {
                next = prev + 1;
                if (next >= Stands.Count)
                    next = 0;
            }

            //scambio posizione offset
            Vector3 tmpOff = Stands[prev].Offset;
            // Offsets are swapped before the entries, so the two stands trade list positions while
            // each slot keeps the offset it had.
            Stands[prev].Offset = Stands[next].Offset;
            Stands[next].Offset = tmpOff;

            //scambio raffigurazione
            InfoStand tmpStand = Stands[prev];
            Stands[prev] = Stands[next];
            Stands[next] = tmpStand;

            //scambio posizione offset punto
            tmpOff = Point[prev].Offset;
            // Point is swapped the same way at the same indices, so it must be at least as long as
            // Stands.
            Point[prev].Offset = Point[next].Offset;
            Point[next].Offset = tmpOff;

            //scambio punto
            StandPoint tmpP = Point[prev];
            Point[prev] = Point[next];
            Point[next] = tmpP;

            return next;
        }

        public List<InfoStand> SubType(SubType s)
        {
            return Stands.FindAll(x => x.SubType.Equals(s));
        }

        public List<InfoStand> NotSubType(SubType s)
        {
            return Stands.FindAll(x => !x.SubType.Equals(s));
        }

        /// <summary>
        /// Compares the base fields and chart settings only; Stands, Point, ListOfSubType, Rising,
        /// Offset and ExtraSpace take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            Cluster other = obj as Cluster;
            if (other == null) return false;

            if (!base.Equals(other)) return false;

            #region Charts Customization
            if (!GraphSetting.Equals(other.GraphSetting)) return false;
            if (!BarSetting.Equals(other.BarSetting)) return false;
            if (!PieSetting.Equals(other.PieSetting)) return false;
            if (!Legend.Equals(other.Legend)) return false;
            if (!IveLabel.Equals(other.IveLabel)) return false;
            if (!ItemLabel.Equals(other.ItemLabel)) return false;
            if (LegendCategories.Count != other.LegendCategories.Count) return false;
            for (int i = 0; i < other.LegendCategories.Count; i++)
            {
                if (!LegendCategories[i].Equals(other.LegendCategories[i])) return false;
                if (!IveLabelCategories[i].Equals(other.IveLabelCategories[i])) return false;
            }
            #endregion

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
