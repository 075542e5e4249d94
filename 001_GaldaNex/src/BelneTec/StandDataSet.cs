/*
 * Extends DataSet with a stand format and a font that are copied and compared along with the base
 * fields.
 */
using System;
using UnityEngine;

namespace BelneTec
{
    public class StandDataSet : DataSet
    {
        public StandFormat StandFormat = new StandFormat();
        public Font Font = new Font();

        public StandDataSet() { }
        public StandDataSet(string name) : base(name) { }

        public void CopyFrom(StandDataSet other)
        {
            base.CopyFrom(other);
            StandFormat.CopyFrom(other.StandFormat);
            Font.CopyFrom(other.Font);
        }

        /// <summary>
        /// Returns false unless obj is a StandDataSet whose base fields, font and format all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            DataSet other = obj as DataSet;
            if (other == null) return false;

            if (!base.Equals(other)) return false;

            StandDataSet s = obj as StandDataSet;
            if (s == null) return false;

            if (!Font.Equals(s.Font)) return false;
            if (!StandFormat.Equals(s.StandFormat)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
