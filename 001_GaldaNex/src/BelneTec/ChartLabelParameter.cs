/*
 * Holds the text, colours and positions for one chart label, and copies one x-axis value into it
 * from a CsvColumn. The value goes into dateValue, floatValue or stringValue depending on the
 * column's Type, and the other two keep their previous values.
 */
using System;
using UnityEngine;

namespace BelneTec
{
    /*===========================
    OBJs
    ============================*/

    public class ChartLabelParameter
    {
        public string header = "";
        public string label = "";
        public DateTime dateValue = DateTime.Now;
        public float floatValue = 0f;
        public string stringValue = "";
        public Vector3 origin = Vector3.zero;
        public Vector3 p1pos = Vector3.zero;
        public Vector3 p2pos = Vector3.zero;
        public Vector3 p3pos = Vector3.zero;
        public Color textColor = Color.white;
        public Color underlayColor = Color.white;
        public Color pointColor = Color.white;
        public Color lineColor = Color.white;

        /// <summary>
        /// Reads the cell at index from the typed list that matches the column's Type. A column
        /// still at NONE leaves every field unchanged.
        /// </summary>
        public void SetValues(CsvColumn abscissa, int index)
        {
            if(!abscissa.IsAbscissaType)
                return;

            if(abscissa.Type == CsvColumnType.TIME)
                dateValue = abscissa.time[index];

            if(abscissa.Type == CsvColumnType.FLOAT)
                floatValue = abscissa.numeric[index];

            if(abscissa.Type == CsvColumnType.STRING)
                stringValue = abscissa.alphanumeric[index];
        }

        /// <summary>
        /// Same as SetValues but for the column's last cell; an empty typed list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetLastValues(CsvColumn abscissa)
        {
            if(!abscissa.IsAbscissaType)
                return;

            if(abscissa.Type == CsvColumnType.TIME)
                dateValue = abscissa.time[abscissa.time.Count-1];

            if(abscissa.Type == CsvColumnType.FLOAT)
                floatValue = abscissa.numeric[abscissa.numeric.Count-1];

            if(abscissa.Type == CsvColumnType.STRING)
                stringValue = abscissa.alphanumeric[abscissa.alphanumeric.Count-1];
        }
    }
}
