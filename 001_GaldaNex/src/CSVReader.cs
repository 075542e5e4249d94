/*
 * Downloads delimited text from a URL inside a Unity coroutine, splits it into a string grid
 * indexed by field and line, and turns each header column into a CsvColumn. Parsed results are
 * cached by URL in Loaded, so a repeated DataFromUrl only reselects the cached entry as Current
 * and rebuilds its columns from the stored grid. Current is replaced on every call, including
 * failed downloads, which leave it with a null Grid and are not cached. XColumn is the index of
 * the abscissa column within Current.Columns, or -1 when no header matched. Once chosen, the
 * abscissa header persists across files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BelneTec;
using UnityEngine;
using UnityEngine.Networking;

public class CSVReader : MonoBehaviour {
    [Serializable]
    public class Downloaded {
        public string Url { get; protected set; } = "";
        public List<CsvColumn> Columns = new();
        public string[,] Grid;

        public Downloaded() {
        }

        public Downloaded(string url) {
            Url = url;
        }
    }

    public string AbscissaHeader = "";
    public int XColumn { get; protected set; } = -1;
    public int RowStep = 1;
    /// <summary>
    /// Cache of successfully parsed downloads, searched by exact Url.
    /// </summary>
    private readonly List<Downloaded> Loaded = new List<Downloaded>();
    private string LineSeparator;
    public Downloaded Current = new();

    /// <summary>
    /// Sets Current to the cached entry, or to null when there is none, as a side effect; callers
    /// must reassign Current when this returns false.
    /// </summary>
    private bool AlreadyDownloaded(string url) {
        Current = Loaded.Find(x => x.Url == url);
        return Current != null;
    }

    public IEnumerator DataFromUrl(string url) {
        if (AlreadyDownloaded(url)) {
            InitFromGrid();
            yield break;
        }

        Current = new Downloaded(url);
        UnityWebRequest www;
        // Builds a Uri first; if the Uri constructor rejects the string, the raw string is passed
        // to UnityWebRequest instead.
        try {
            Uri uri = new Uri(url);
            www = UnityWebRequest.Get(uri);
        }
        catch {
            www = UnityWebRequest.Get(url);
        }

        yield return www.SendWebRequest();
        // On any failure the coroutine ends with Current holding an empty Downloaded that is not
        // cached, so the same URL is requested again next time.
        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.DataProcessingError || www.result == UnityWebRequest.Result.ProtocolError) {
            if (url.Length > 0) {
                Debug.Log(url + ": " + www.error);
                Engine.Message(url + ": " + www.error);
            }

            yield break;
        }

        DataFromText(www.downloadHandler.text);
    }

    private void DataFromText(string text) {
        // Clearing forces line-ending detection on this text; the first SplitCsvGrid call fixes it
        // for the calls that follow.
        LineSeparator = "";
        Current.Grid = SplitCsvGrid(text, ',');
        int x = Current.Grid.GetUpperBound(0);
        Current.Grid = SplitCsvGrid(text, ';');
        int y = Current.Grid.GetUpperBound(0);
        // GetUpperBound(0) equals the widest line's field count. Semicolon wins ties, and comma is
        // used only when it yields more fields; for example, "a;b,c" gives 2 fields either way, so
        // ';' is kept.
        if (x > y) {
            Current.Grid = SplitCsvGrid(text, ',');
        }

        InitFromGrid();
        Loaded.Add(Current);
    }

    private void InitFromGrid() {
        // Cleared so that a file without the abscissa header reports -1; while it stays -1, the
        // Remove pass is skipped.
        XColumn = -1;
        OutputGrid(Current.Grid);
        if (XColumn < 0) {
            return;
        }

        // Passes the abscissa column's nullValues to every column, the abscissa column included.
        foreach (CsvColumn column in Current.Columns) {
            column.Remove(Current.Columns[XColumn].nullValues);
        }
    }

    private void OutputGrid(string[,] grid) {
        // Because the grid has one spare slot, this upper bound is exactly the widest line's field
        // count.
        int xColumns = grid.GetUpperBound(0);
        int headerRow = 0;
        bool ok = false;
        while (!ok && headerRow < grid.GetUpperBound(1)) {
            ok = true;
            for (int x = 0; x < xColumns; x++) {
                if (grid[x, headerRow] == null) {
                    ok = false;
                    headerRow++;
                    break;
                }
            }
        }

        if (!ok) {
            Engine.ShowError("Non trovo la riga di header nel file" + Environment.NewLine + Current.Url);
            return;
        }

        Current.Columns = new List<CsvColumn>();
        for (int x = 0; x < xColumns; x++) {
            string header = grid[x, headerRow];
            // Empty header cells are skipped, so XColumn counts only kept columns and can differ
            // from the grid's field index.
            if (header.Length == 0) {
                continue;
            }

            // The first non-empty header seen becomes the abscissa for this and all later files
            // unless AbscissaHeader is set beforehand; matching ignores case.
            if (AbscissaHeader == "") {
                AbscissaHeader = header;
            }

            if (header.ToLower() == AbscissaHeader.ToLower()) {
                XColumn = Current.Columns.Count;
            }

            CsvColumn c = new CsvColumn(header);
            int lastNotNull = 0;
            // Dimension 1's upper bound equals the line count, so y covers every line after the
            // header. With RowStep above 1, every RowStep-th line is sampled, and null cells from
            // short lines are dropped.
            for (int y = headerRow + 1; y < grid.GetUpperBound(1); y += RowStep) {
                if (grid[x, y] != null) {
                    c.Add(grid[x, y]);
                    lastNotNull = y;
                }
            }

            // when headers length is lower than the other rows
            for (int y = grid.GetUpperBound(1) - 1; y > headerRow; y--) {
                if (grid[x, y] != null) {
                    if (y <= lastNotNull) {
                        break;
                    }

                    c.Add(grid[x, y]);
                    break;
                }
            }

            Current.Columns.Add(c);
        }
    }

    private string[,] SplitCsvGrid(string csvText, char csvSeparator) {
        // The line ending is chosen once per text: "\r\n" when the first line break is preceded by
        // '\r', otherwise "\n".
        if (string.IsNullOrEmpty(LineSeparator)) {
            LineSeparator = "\n";
            int contains = csvText.IndexOf(LineSeparator);
            if (contains == -1) {
                LineSeparator = "\r\n";
            }
            else {
                int containsR = csvText.IndexOf("\r\n");
                if (containsR >= 0 && containsR < contains) {
                    LineSeparator = "\r\n";
                }
            }
        }

        string[] lines = csvText.Split(LineSeparator, StringSplitOptions.None);
        int maxRow = 0;
        for (int i = 0; i < lines.Length; i++) {
            string[] values = SplitCsvLine(lines[i], csvSeparator);
            maxRow = Mathf.Max(maxRow, values.Length);
        }

        // One spare slot in each dimension makes GetUpperBound return the field and line counts
        // used by OutputGrid; cells for missing fields stay null.
        string[,] outputStr = new string[maxRow + 1, lines.Length + 1];
        for (int i = 0; i < lines.Length; i++) {
            string[] values = SplitCsvLine(lines[i], csvSeparator);
            for (int j = 0; j < values.Length; j++) {
                outputStr[j, i] = values[j];
                // Doubled quotes inside a field become single quotes.
                outputStr[j, i] = outputStr[j, i].Replace("\"\"", "\"");
            }
        }

        return outputStr;
    }

    private string[] SplitCsvLine(string line, char csvSeparator) {
        string csvLineSeparator = "\r\n";

        // Each match is an empty field before a separator, a quoted field that may contain ""
        // escapes, or an unquoted run, followed by an optional separator; CR and LF never enter a
        // field. With ExplicitCapture only x is captured, so Groups[1] is the field text without
        // its surrounding quotes. For example, a,"b,c",,d gives a | b,c | empty | d.
        return (from Match m in Regex.Matches(line,
                $@"(((?<x>(?=[{csvSeparator}{csvLineSeparator}]+))|""(?<x>([^""]|"""")+)""|(?<x>[^{csvSeparator}{csvLineSeparator}]+)){csvSeparator}?)",
                RegexOptions.ExplicitCapture)
            select m.Groups[1].Value).ToArray();
    }
}
