/*
 * Compares strings in natural order. Spaces are removed, each string is split into runs of digits
 * and non-digits, and the parts are compared in turn, as numbers where both parse as int and
 * otherwise by string.CompareTo. Split results are cached per instance, so strings compared again
 * reuse them. Dispose empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace syvavel.Helpers
{
    public class NaturalSortComparer<T> : IComparer<string>, IDisposable
    {
        private bool isAscending;

        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            this.isAscending = inAscendingOrder;
        }

        #region IComparer<string> Members

        public int Compare(string x, string y)
        {
            return ((IComparer<string>)this).Compare(x, y);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            if (x == y)
                return 0;

            string[] x1, y1;
            if (!table.TryGetValue(x, out x1))
            {
                // The capturing group keeps the digit runs. For example, "a10b" becomes
                // ["a","10","b"] and "a9" becomes ["a","9",""], so comparing them reaches 9
                // against 10 and returns -1.
                x1 = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, x1);
            }
            if (!table.TryGetValue(y, out y1))
            {
                y1 = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, y1);
            }

            int returnVal;

            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                {
                    returnVal = PartCompare(x1[i], y1[i]);
                    // In descending order, the sign of every result is flipped, including the
                    // length-based results below.
                    return isAscending ? returnVal : -returnVal;
                }
            }
            // When all shared parts are equal, the string with fewer parts, the prefix, comes
            // first.
            if (y1.Length > x1.Length)
            {
                returnVal = -1;
            }
            else if (x1.Length > y1.Length)
            {
                returnVal = 1;
            }
            else
            {
                returnVal = 0;
            }
            return isAscending ? returnVal : -returnVal;
        }

        #endregion

        private static int PartCompare(string left, string right)
        {
            if (!int.TryParse(left, out int x))
                return left.CompareTo(right);
            if (!int.TryParse(right, out int y))
                return left.CompareTo(right);
            return x.CompareTo(y);
        }

        Dictionary<string, string[]> table = new Dictionary<string, string[]>();

        #region IDisposable Members

        public void Dispose()
        {
            table.Clear();
            table = null;
        }

        #endregion
    }
}
