/*
 * Stores one CSV column's cells in a typed list and picks the type from the first non-empty cell.
 * It also turns filter settings into row indices. Add takes one cell at a time. Empty cells that
 * arrive before the type is known wait in temp, and are backfilled with defaults once a cell reads
 * as an it-IT date, an it-IT number or, failing both, text. selected and nullValues record row
 * indices next to the typed list. FilterBy() fills selected from Category's operator and value,
 * and FilterBy(List<int>) then keeps only the given rows. CalcSize must run before GetMaxIndices
 * or GetMinIndices, which compare against its cached min and max.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Globalization;
using Crest;
using UnityEngine;

namespace BelneTec
{
    /*===========================
    OBJs
    ============================*/

    [Serializable]
    public class CsvColumn
    {
        /*===========================
        Public Variables
        ============================*/
        public string Header { get; protected set; } = "";
        /// <summary>
        /// Add writes cells only into the one list that matches Type (time, numeric or
        /// alphanumeric). Remove, FilterBy and AbscissaCount also act only on that list.
        /// </summary>
        public CsvColumnType Type;
        public List<DateTime> time = new List<DateTime>();
        public List<float> numeric = new List<float>();
        /// <summary>
        /// Filtered alongside numeric by FilterBy(List&lt;int&gt;), which checks bounds on it
        /// separately.
        /// </summary>
        public List<float> percentage = new List<float>();
        public List<string> alphanumeric = new List<string>();
        /// <summary>
        /// Add appends each new row's index, so it starts as 0..n-1. FilterBy() replaces it with
        /// the indices of matching rows, and Remove deletes entries at the same positions as in the
        /// typed list.
        /// </summary>
        public List<int> selected = new List<int>();
        /// <summary>
        /// Row indices of cells that arrived empty. Their slots in the typed list hold a default:
        /// DateTime(0), "" or 0.
        /// </summary>
        public List<int> nullValues = new List<int>();
        /// <summary>
        /// Size[0] is the minimum and Size[1] the maximum of numeric; only CalcSize sets them.
        /// </summary>
        public float[] Size { get; protected set; } = new float[2];
        public Category Category = new Category();
        /// <summary>
        /// Empty cells received while Type is still NONE. Each is later turned into one default
        /// value at the front of the chosen typed list.
        /// </summary>
        public List<string> temp = new List<string>();

        /// <summary>
        /// Header and Category.Header get the raw text. The label swaps underscores for spaces and
        /// capitalises the first character, so "unit_price" becomes "Unit price". An empty header
        /// makes FirstCharToUpper throw ArgumentException.
        /// </summary>
        public CsvColumn(string header)
        {
            Header = Category.Header = header;
            Category.Label = Header.Replace("_", " ").FirstCharToUpper();
        }

        /// <summary>
        /// MemberwiseClone shares every reference field, so the lists reassigned below get fresh
        /// copies. This lets Add, Remove or filtering on the copy leave those lists of the original
        /// untouched.
        /// </summary>
        public CsvColumn DeepCopy()
        {
            CsvColumn other = (CsvColumn)this.MemberwiseClone();
            // Category is deep-copied so filter settings changed on the copy do not affect the
            // original column.
            other.Category = Category.DeepCopy();
            other.numeric = new List<float>(numeric);
            other.alphanumeric = new List<string>(alphanumeric);
            other.time = new List<DateTime>(time);
            other.selected = new List<int>(selected);
            other.temp = new List<string>(temp);
            other.Size = new float[2] { Size[0], Size[1]};
            other.Type = Type;
            return other;
        }

        /// <summary>
        /// Appends one cell and, while Type is NONE, chooses the column type. Example: Add(""),
        /// Add(""), Add("3,5") gives temp two entries, then numeric [0, 0, 3.5], Type FLOAT,
        /// selected [0, 1, 2] and nullValues [0, 1].
        /// </summary>
        public void Add(string value)
        {
            // Every cell, empty or not, gets a row index first, so selected.Count-1 is this cell's
            // row.
            selected.Add(selected.Count);
            if (value == null || value.Length == 0)
            {
                nullValues.Add(selected.Count-1);

                // A default is stored for each empty cell so the typed list stays the same length
                // as selected. While Type is NONE the cell waits in temp instead.
                switch (Type)
                {
                    case CsvColumnType.NONE: temp.Add(value); break;
                    case CsvColumnType.TIME: time.Add(new DateTime(0)); break;
                    case CsvColumnType.STRING: alphanumeric.Add(""); break;
                    case CsvColumnType.FLOAT: numeric.Add(0); break;
                }

                return;
            }

            // With it-IT separators and NumberStyles.Number, "1.234,5" reads as 1234.5.
            NumberStyles number = NumberStyles.Number;
            CultureInfo en_gb = CultureInfo.CreateSpecificCulture("it-IT");

            switch (Type)
            { 
                // Detection tries a date first, then a number, then text. A cell that matches an
                // it-IT date pattern never becomes a number.
                case CsvColumnType.NONE: 
                    if(CheckTime(value, CultureInfo.GetCultureInfo("it-IT")))
                        break;

                    if (float.TryParse(value, number, en_gb, out float valueFloat))
                    {
                        // Each pending empty cell becomes a 0 ahead of this value, so positions in
                        // numeric match row indices.
                        foreach(string str in temp)
                            numeric.Add(0);

                        temp.Clear();
                        numeric.Add(valueFloat);
                        Type = CsvColumnType.FLOAT;
                    }
                    else
                    {
                        // A first non-empty cell that is neither a date nor a number makes the
                        // whole column text, and pending empties become "". Later number-like
                        // cells are then kept as plain strings.
                        foreach(string str in temp)
                            alphanumeric.Add("");

                        temp.Clear();
                        alphanumeric.Add(value);
                        Type = CsvColumnType.STRING;
                    }
                break;
                case CsvColumnType.TIME:
                    // Once the type is TIME, later cells are parsed with it-IT, and the time of
                    // day is dropped. Unparsable dates become DateTime(0).
                    if (DateTime.TryParse(value, CultureInfo.GetCultureInfo("it-IT"), DateTimeStyles.None, out DateTime date))
                        time.Add(new DateTime(date.Year, date.Month, date.Day));
                    else
                        time.Add(new DateTime(0));
                break;
                // Text cells are stored exactly as given, with no trimming.
                case CsvColumnType.STRING:
                    if (value == null)
                        alphanumeric.Add("");
                    else
                        alphanumeric.Add(value);
                break;
                // Once the type is FLOAT, an unparsable cell is stored as 0 but is not added to
                // nullValues. In numeric it looks the same as a real 0.
                case CsvColumnType.FLOAT:
                    if (float.TryParse(value, number, en_gb, out float n))
                        numeric.Add(n);
                    else
                        numeric.Add(0);
                break;
             }
        }

        /// <summary>
        /// Tries every date and time pattern of the culture as an exact match. On a match it
        /// backfills pending empties with DateTime(0), stores only the date part and switches Type
        /// to TIME. With no match it returns false and changes nothing.
        /// </summary>
        private bool CheckTime(string value, CultureInfo culture)
        {
            var formats = culture.DateTimeFormat.GetAllDateTimePatterns();

            if (DateTime.TryParseExact(value, formats, culture, DateTimeStyles.None, out DateTime date))
            {
                foreach(string str in temp)
                    time.Add(new DateTime(0));

                temp.Clear();
                time.Add(new DateTime(date.Year, date.Month, date.Day));
                Type = CsvColumnType.TIME;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes rows from the typed list and from selected at the same positions. Only the
        /// branch matching Type runs, so a NONE column loses nothing.
        /// </summary>
        public void Remove(List<int> lstIndices)
        {
            // Removing from the highest index down keeps later RemoveAt calls from being shifted.
            // For [1, 3], row 3 goes before row 1. The sorted copy leaves the caller's list
            // unchanged.
            lstIndices = lstIndices.OrderByDescending(i => i).ToList();

            if (Type == CsvColumnType.TIME)
            { 
                foreach(int index in lstIndices)
                {
                    time.RemoveAt(index);
                    selected.RemoveAt(index);
                }
            }

            if (Type == CsvColumnType.STRING)
            {
                foreach(int index in lstIndices)
                {
                    alphanumeric.RemoveAt(index);
                    selected.RemoveAt(index);
                }
            }

            if (Type == CsvColumnType.FLOAT) 
            {
                foreach(int index in lstIndices)
                {
                    numeric.RemoveAt(index);
                    selected.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// False while Type is NONE. Add leaves Type at NONE as long as only empty cells arrive.
        /// </summary>
        public bool IsAbscissaType
        {
            get {return Type != CsvColumnType.NONE;}
        }

        /// <summary>
        /// Counts only the typed list. Pending empties in temp are not counted, so a column that
        /// has received only empty cells reports 0.
        /// </summary>
        public int AbscissaCount()
        {
            switch(Type)
            {
                case CsvColumnType.TIME: return time.Count;
                case CsvColumnType.FLOAT: return numeric.Count;
                case CsvColumnType.STRING: return alphanumeric.Count;
                default: return 0;
            }
        }

        /// <summary>
        /// Caches the min and max of numeric; with no numbers both become 0. Call it again after
        /// anything changes numeric, because the index lookups below compare against these cached
        /// values.
        /// </summary>
        public void CalcSize()
        {
            if(numeric.Count == 0)
            {
                Size[0] = Size[1] = 0f;
                return;
            }

            Size[0] = Mathf.Min(numeric.ToArray());
            Size[1] = Mathf.Max(numeric.ToArray());
        }

        /// <summary>
        /// Uses exact float equality against Size[1], and every tie counts. For numeric [2, 5, 5]
        /// with Size [2, 5] the result is [1, 2]. Indices are positions in numeric.
        /// </summary>
        public List<int> GetMaxIndices()
        {
            return Enumerable.Range(0, numeric.Count)
                 .Where(i => numeric[i] == Size[1])
                 .ToList();
        }

        /// <summary>
        /// Same as GetMaxIndices but compared with Size[0]; the example above gives [0].
        /// </summary>
        public List<int> GetMinIndices()
        {
            return Enumerable.Range(0, numeric.Count)
                 .Where(i => numeric[i] == Size[0])
                 .ToList();
        }

        /// <summary>
        /// Reads a filter bound as an it-IT date, or as a bare integer year if that fails.
        /// </summary>
        private bool ValidateTime(string entry, out DateTime datetime)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo("it-IT");
            if (DateTime.TryParse(entry, culture, DateTimeStyles.None, out datetime))
                return true;
            else if (int.TryParse(entry, out int year))
            {
                // A bare integer N that does not parse as a date means 31 December of year N, the
                // last day of that year.
                datetime = new DateTime(year,12,31);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces selected with the indices of typed-list entries that pass Category's filter. A
        /// value of the form "a&amp;&amp;b" gives two bounds for BETWEEN and BETWEEN__EQUAL; the
        /// single-bound operators use only the first. If any bound fails to parse, selected stays
        /// empty.
        /// </summary>
        public void FilterBy()
        {
            // selected is cleared first, so any early return means no row is selected.
            selected = new List<int>();

            if(Category.filterOperator == FilterOperator.NONE || Category.filterValue.Length == 0)
                return;

            // With RemoveEmptyEntries, an input of only "&&" leaves an empty array, which
            // selects nothing.
            string[] splitValue = Category.filterValue.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitValue.Length == 0)
                return;

            switch (Type)
            {
                case CsvColumnType.TIME:
                    if (!ValidateTime(splitValue[0], out DateTime valueOne))
                        return;

                    // With only one bound, the upper bound is the current time. A BETWEEN filter
                    // then runs from that bound up to now.
                    DateTime valueTwo = DateTime.Now;
                    if(splitValue.Length > 1)
                    {
                        if (!ValidateTime(splitValue[1], out valueTwo))
                            return;

                        // The bounds are put in order, so "b&&a" filters the same way as "a&&b".
                        if(valueTwo < valueOne)
                        {
                            DateTime tempDate = valueTwo;
                            valueTwo = valueOne;
                            valueOne = tempDate;
                        }

                        // The upper bound is moved to the last tick of its day when the filter
                        // includes equality, so whole end days are kept; this happens after the
                        // bounds are ordered.
                        if(Category.FilterContainsEqual())
                            valueTwo = valueTwo.AddDays(1).AddTicks(-1);
                    }

                    // Each case pairs every value with its index and keeps the indices of matches,
                    // so selected holds positions in time. Stored times have no time of day, so
                    // EQUAL matches only when the bound is also at midnight.
                    switch (Category.filterOperator)
                    {
                        case FilterOperator.GREATER: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v > valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.GREATER_EQUAL: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v >= valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v < valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS_EQUAL: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v <= valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.EQUAL: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v == valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.NOT_EQUAL: 
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v != valueOne).Select(x => x.i)
                                .ToList();
                        break;
                        // BETWEEN leaves out both bounds, while BETWEEN__EQUAL keeps values equal
                        // to either bound.
                        case FilterOperator.BETWEEN:
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v > valueOne && x.v < valueTwo).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.BETWEEN__EQUAL:
                            selected = 
                            time.Select((v, i) => new { v, i })
                                .Where(x => x.v >= valueOne && x.v <= valueTwo).Select(x => x.i)
                                .ToList();
                        break;
                    }
                break;
                case CsvColumnType.STRING:
                    // The swap uses CompareTo, which is case-sensitive and culture-aware. The
                    // filters below compare with case ignored.
                    if(splitValue.Length > 1 && splitValue[0].CompareTo(splitValue[1]) > 0)
                    {
                        string temp = splitValue[1];
                        splitValue[1] = splitValue[0];
                        splitValue[0] = temp;
                    }

                    switch (Category.filterOperator)
                    {
                        // Comparisons ignore case, so with bound "m", "Apple" is LESS and "zoo" is
                        // GREATER.
                        case FilterOperator.GREATER:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) > 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.GREATER_EQUAL:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) >= 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) < 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS_EQUAL:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) <= 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.EQUAL:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) == 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.NOT_EQUAL:
                            selected =
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) != 0).Select(x => x.i)
                                .ToList();
                        break;
                        // The upper bound is the last split part. With only one part it equals the
                        // lower bound, so BETWEEN selects nothing and BETWEEN__EQUAL selects only
                        // case-insensitive matches of that part.
                        case FilterOperator.BETWEEN:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) > 0 && string.Compare(x.v, splitValue[splitValue.Length-1], true) < 0).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.BETWEEN__EQUAL:
                            selected = 
                            alphanumeric.Select((v, i) => new { v, i })
                                .Where(x => string.Compare(x.v, splitValue[0], true) >= 0 && string.Compare(x.v, splitValue[splitValue.Length-1], true) <= 0).Select(x => x.i)
                                .ToList();
                        break;
                    }

                break;
                case CsvColumnType.FLOAT:
                    // Filter numbers use it-IT, as cell values do.
                    if(!float.TryParse(splitValue[0], NumberStyles.Number, CultureInfo.GetCultureInfo("it-IT"), out float numberOne))
                        return;

                    // With a single bound, the upper bound stays 0, and the swap below only runs
                    // when two bounds are given.
                    float numberTwo = 0.0f;
                    if(splitValue.Length > 1)
                    {
                        if (!float.TryParse(splitValue[1], NumberStyles.Number, CultureInfo.GetCultureInfo("it-IT"), out numberTwo))
                            return;

                        if(numberOne > numberTwo)
                        {
                            float temp = numberTwo;
                            numberTwo = numberOne;
                            numberOne = temp;
                        }
                    }

                    // Comparisons are exact on float values, so EQUAL needs the bound to parse to
                    // the very same float as the stored cell.
                    switch (Category.filterOperator)
                    {
                        case FilterOperator.GREATER: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v > numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.GREATER_EQUAL: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v >= numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v < numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.LESS_EQUAL: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v <= numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.EQUAL: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v == numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.NOT_EQUAL: 
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v != numberOne).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.BETWEEN:
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v > numberOne && x.v < numberTwo).Select(x => x.i)
                                .ToList();
                        break;
                        case FilterOperator.BETWEEN__EQUAL:
                            selected = 
                            numeric.Select((v, i) => new { v, i })
                                .Where(x => x.v >= numberOne && x.v <= numberTwo).Select(x => x.i)
                                .ToList();
                        break;
                    }
                break;
            }
        }

        /// <summary>
        /// Rebuilds the typed list to hold only the entries at the given indices, in the order
        /// given. Indices past the end are dropped, and a repeated index repeats its value.
        /// selected, nullValues and temp are not touched, so they still refer to positions from
        /// before this call.
        /// </summary>
        public void FilterBy(List<int> lstIndices)
        {
            if (Type == CsvColumnType.TIME)
            {
                List<DateTime> lstTemp = new List<DateTime>();
                foreach (int index in lstIndices)
                    if(index < time.Count)
                        lstTemp.Add(time[index]);
                
                time = new List<DateTime>(lstTemp);
            }

            if (Type == CsvColumnType.STRING)
            {
                List<string> lstTemp = new List<string>();
                foreach (int index in lstIndices)
                    if(index < alphanumeric.Count)
                        lstTemp.Add(alphanumeric[index]);
                
                alphanumeric = new List<string>(lstTemp);
            }

            if (Type == CsvColumnType.FLOAT)
            {
                List<float> lstTemp = new List<float>();
                // percentage is bounds-checked separately from numeric, so an index valid for one
                // list but not the other adds to one result only.
                List<float> lstPctTemp = new List<float>();
                foreach (int index in lstIndices)
                {
                    if(index < numeric.Count)
                        lstTemp.Add(numeric[index]);

                    if(index < percentage.Count)
                        lstPctTemp.Add(percentage[index]);
                }
                
                numeric = new List<float>(lstTemp);
                percentage = new List<float>(lstPctTemp);
            }
        }
    }
}
