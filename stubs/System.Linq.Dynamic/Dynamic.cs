// Stand-in for the System.Linq.Dynamic library: the program names the namespace in `using` lines
// (BelneTec/CsvColumn.cs, RecordingManager.cs); RecordingManager.OpenMovie calls Count() on the
// picker's string[] through it, with no System.Linq in scope: a count of the sequence's items.
using System.Collections;

namespace System.Linq.Dynamic
{
    public static class DynamicEnumerable
    {
        public static int Count(this IEnumerable source)
        {
            int count = 0;
            foreach (var item in source) count++;
            return count;
        }
    }
}
