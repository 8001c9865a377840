/*
 * Provides spreadsheet-style worksheet functions as static methods that take plain values or Cell
 * objects and return doubles, strings, booleans, tick counts or Cells. Cell arguments are mostly
 * read through RawData; some methods use Data instead. HLOOKUP, VLOOKUP and their underscore
 * variants all forward to Lookup, which scans the first row or column of a Cell[,] range. Lookup
 * reports failures through Cell.LogException, and labels ranges in those messages with
 * ContentModule.columnArray. Failed numeric results come back as the Bogus sentinel, which ISERR
 * and IsBogus test for. Date functions encode dates as DateTime tick counts and parse text with
 * the cultures of ContentModule.ActiveModule.
 */
using System;

namespace LorviVio.ContentLoader
{
    /// <summary>
    /// Holds only static members and no instance state, so callers use every function as
    /// XCel.NAME(...).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class XCel
    {
        /// <summary>
        /// Unwraps a Cell to its RawData and then casts. Because the cast unboxes, T must match the
        /// stored type exactly: a boxed double read as Resolve&lt;int&gt; throws
        /// InvalidCastException.
        /// </summary>
        public static T Resolve<T>(object obj)
        {
            if (obj is Cell) return (T)(((Cell)obj).RawData);
            else return (T)obj;
        }

        /// <summary>
        /// Evaluates every condition with no short-circuit. An empty argument list returns true.
        /// </summary>
        public static bool AND(params bool[] conditions)
        {
            bool b = true;
            foreach (bool c in conditions) b &= c;
            return b;
        }
        /// <summary>
        /// DoubleCell and StringCell each go through their own explicit bool conversion. Any cell
        /// that is not a DoubleCell is cast as a StringCell. An empty list returns true.
        /// </summary>
        public static bool AND(params Cell[] conditions)
        {
            bool b = true;
            foreach (Cell c in conditions)
                if (c is DoubleCell) b &= (bool)((DoubleCell)c);
                else b &= (bool)((StringCell)c);
            return b;
        }
        public static bool FALSE()
        {
            return false;
        }
        /// <summary>
        /// Both branch values are already evaluated by the caller before the call, so each branch's
        /// side effects happen whatever the comparison is.
        /// </summary>
        public static object IF(bool comparison, object rvalTrue, object rvalFalse)
        {
            if (comparison) return rvalTrue;
            else return rvalFalse;
        }
        /// <summary>
        /// Overload for jagged Cell arrays, so that choosing between two ranges keeps the Cell[][]
        /// type instead of returning object.
        /// </summary>
        public static Cell[][] IF(bool comparison, Cell[][] rvalTrue, Cell[][] rvalFalse)
        {
            if (comparison) return rvalTrue;
            else return rvalFalse;
        }
        /// <summary>
        /// Counts only a string holding exactly one space as blank; an empty string does not count.
        /// A null argument throws on GetType.
        /// </summary>
        public static bool ISBLANK(object val)
        {
            return (val.GetType() == typeof(string) && val.ToString() == " ");
        }
        /// <summary>
        /// Reads cell.Data, not RawData as ISNUMBER and ISTEXT do, so the test depends on the
        /// cell's Data form.
        /// </summary>
        public static bool ISBLANK(Cell cell)
        {
            return (cell.Data.GetType() == typeof(string) && cell.Data.ToString() == " ");
        }
        /// <summary>
        /// The exact type test means a boxed int or decimal is not counted as a number; only double
        /// is.
        /// </summary>
        public static bool ISNUMBER(object val)
        {
            return val.GetType() == typeof(double);
        }
        public static bool ISNUMBER(Cell cell)
        {
            return cell.RawData.GetType() == typeof(double);
        }
        public static bool ISTEXT(object val)
        {
            return val.GetType() == typeof(string);
        }
        public static bool ISTEXT(Cell cell)
        {
            return cell.RawData.GetType() == typeof(string);
        }
        public static bool NOT(bool condition)
        {
            return !condition;
        }
        /// <summary>
        /// Evaluates every condition with no short-circuit. An empty argument list returns false.
        /// </summary>
        public static bool OR(params bool[] conditions)
        {
            bool b = false;
            foreach (bool c in conditions) b |= c;
            return b;
        }
        public static bool TRUE()
        {
            return true;
        }

        /// <summary>
        /// The compiler picks this overload when every argument is a string. string.Concat treats
        /// null elements as empty.
        /// </summary>
        public static string CONCATENATE(params string[] values)
        {
            return string.Concat(values);
        }
        /// <summary>
        /// Cells contribute their Data text and all other objects their ToString(). IsSubclassOf is
        /// true only for derived types, so an object whose runtime type is exactly Cell takes the
        /// ToString() path. A null element throws on GetType.
        /// </summary>
        public static string CONCATENATE(params object[] values)
        {
            string s = "";
            foreach (object o in values)
            {
                if (o.GetType().IsSubclassOf(typeof(Cell)))
                    s += ((Cell)o).Data.ToString();
                else
                    s += o.ToString();
            }
            return s;
        }
        /// <summary>
        /// Joins the Data text of each cell in order. For example, cells holding "ab" and "cd" give
        /// "abcd".
        /// </summary>
        public static string CONCATENATE(params Cell[] cells)
        {
            string s = "";
            foreach (Cell c in cells)
                s += c.Data.ToString();
            return s;
        }

        /// <summary>
        /// Uses string ==, which compares ordinally and is case-sensitive; two nulls compare equal.
        /// </summary>
        public static bool EXACT(string text1, string text2)
        {
            return text1 == text2;
        }

        /// <summary>
        /// With no count, returns the first character, or "" for an empty string.
        /// </summary>
        public static string LEFT(string text)
        {
            return text.Length > 0 ? text.Substring(0, 1) : "";
        }
        /// <summary>
        /// Any count at or above the length returns the whole text. For example, LEFT("abc", 5)
        /// gives "abc" and LEFT("abc", 2) gives "ab".
        /// </summary>
        public static string LEFT(string text, int charCount)
        {
            return text.Length <= charCount ? text : text.Substring(0, charCount);
        }
        /// <summary>
        /// The length test uses the raw double, but the cut uses Convert.ToInt32, which rounds half
        /// to even. For example, LEFT("abcd", 2.5) takes 2 characters.
        /// </summary>
        public static string LEFT(string text, double charCount)
        {
            return text.Length <= charCount ? text : text.Substring(0, Convert.ToInt32(charCount));
        }
        public static int LEN(string text)
        {
            return text.Length;
        }
        /// <summary>
        /// startPosition is zero-based, as Substring requires. The count is clipped to the end of
        /// the text: MID("abcdef", 2, 10) gives "cdef" because 6 &lt;= 12 leaves 6 - 2 = 4
        /// characters.
        /// </summary>
        public static string MID(string text, int startPosition, int charCount)
        {
            return text.Substring(startPosition, (text.Length <= charCount + startPosition) ? (text.Length - startPosition) : charCount);
        }
        /// <summary>
        /// Same clipping as the int overload after rounding each argument with Convert.ToInt32,
        /// where 1.5 becomes 2 and 2.5 becomes 2.
        /// </summary>
        public static string MID(string text, double startPosition, double charCount)
        {
            return text.Substring(Convert.ToInt32(startPosition), (text.Length <= Convert.ToInt32(charCount)
                + Convert.ToInt32(startPosition)) ? (text.Length - Convert.ToInt32(startPosition)) : Convert.ToInt32(charCount));
        }
        /// <summary>
        /// With no count, returns the last character, or "" for an empty string.
        /// </summary>
        public static string RIGHT(string text)
        {
            return text.Length > 0 ? text.Substring(text.Length - 1, 1) : "";
        }
        /// <summary>
        /// A count at or above the length returns the whole text. Otherwise it takes the last
        /// charCount characters: RIGHT("abcdef", 2) starts at 4 and gives "ef".
        /// </summary>
        public static string RIGHT(string text, int charCount)
        {
            return text.Length <= charCount ? text : text.Substring(text.Length - charCount, charCount);
        }
        public static string RIGHT(string text, double charCount)
        {
            return text.Length <= charCount ? text : text.Substring(text.Length - Convert.ToInt32(charCount), Convert.ToInt32(charCount));
        }
        /// <summary>
        /// Starts the search at index 0.
        /// </summary>
        public static double SEARCH(string searchFor, string searchIn)
        {
            return SEARCH(searchFor, searchIn, 0);
        }
        /// <summary>
        /// Returns the zero-based position of the match as a double, or Bogus when there is none.
        /// For example, SEARCH("c", "abc") gives 2. string.IndexOf here is case-sensitive and uses
        /// the current culture. A start index past the end of searchIn throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static double SEARCH(string searchFor, string searchIn, double startIndex)
        {
            if (searchIn.IndexOf(searchFor, Convert.ToInt32(startIndex)) == -1)
                return XCel.Bogus;
            return Convert.ToDouble(searchIn.IndexOf(searchFor, Convert.ToInt32(startIndex)));
        }
        /// <summary>
        /// format is a .NET numeric format string, such as "0.00", applied with the current
        /// culture.
        /// </summary>
        public static string TEXT(double number, string format)
        {
            return number.ToString(format.ToString());
        }
        /// <summary>
        /// Accepts any object as the format and uses its ToString() text, so a Cell argument goes
        /// through the Cell's own ToString.
        /// </summary>
        public static string TEXT(double number, object format)
        {
            return number.ToString(format.ToString());
        }
        /// <summary>
        /// Converts the string to a double, ignoring any percent signs, dollar signs, pound signs, etc
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static double VALUE(string text)
        {
            // do some cleaning to the string
            text = text.Replace(Cell.CurrencySymbol, "").Replace("%", "");
            // Any text that still fails to parse returns Bogus, so ISERR reports it. "%" is removed
            // without dividing by 100, so "50%" gives 50.
            double value = Bogus;
            try
            {
                value = Convert.ToDouble(text);
            }
            catch (FormatException)
            {
                // do nothing
            }
            return value;
        }

        /// <summary>
        /// Returns the cell's stored Y coordinate as held by Cell.
        /// </summary>
        public static int ROW(Cell c)
        {
            return c.Y;
        }

        /// <summary>
        /// Returns the cell's stored X coordinate as held by Cell.
        /// </summary>
        public static int COLUMN(Cell c)
        {
            return c.X;
        }
        
        /// <summary>
        /// The three-argument HLOOKUP overloads call Lookup with exact=false, so they do
        /// approximate matching. row_index is one-based.
        /// </summary>
        public static Cell HLOOKUP(Cell lookupVal, Cell[,] table, double row_index)
        {
            return Lookup(lookupVal, table, row_index, false, false);
        }

        public static Cell HLOOKUP(double lookupVal, Cell[,] table, double row_index)
        {
            return Lookup(lookupVal, table, row_index, false, false);
        }

        public static Cell HLOOKUP(string lookupVal, Cell[,] table, double row_index)
        {
            return Lookup(lookupVal, table, row_index, false, false);
        }

        /// <summary>
        /// fuzzyLookup is inverted into Lookup's exact flag: true allows approximate matches and
        /// false demands an exact key.
        /// </summary>
        public static Cell HLOOKUP(string lookupVal, Cell[,] table, double row_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, row_index, false, !fuzzyLookup);
        }

        public static Cell HLOOKUP(object lookupVal, Cell[,] table, double row_index)
        {
            return Lookup(lookupVal, table, row_index, false, false);
        }

        public static Cell HLOOKUP(Cell lookupVal, Cell[,] table, double row_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, row_index, false, !fuzzyLookup);
        }

        public static Cell HLOOKUP(double lookupVal, Cell[,] table, double row_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, row_index, false, !fuzzyLookup);
        }

        /// <summary>
        /// Takes an untyped lookup value and, like the three-argument HLOOKUP overloads, matches
        /// approximately.
        /// </summary>
        public static Cell _HLOOKUP(object lookup, Cell[,] table, double row_index)
        {
            return Lookup(lookup, table, row_index, false, false);
        }
        
        /// <summary>
        /// The three-argument VLOOKUP overloads search the keys table[0, i] with exact=false, and
        /// col_index is one-based.
        /// </summary>
        public static Cell VLOOKUP(Cell lookupVal, Cell[,] table, double col_index)
        {
            return Lookup(lookupVal, table, col_index, true, false);
        }

        public static Cell VLOOKUP(double lookupVal, Cell[,] table, double col_index)
        {
            return Lookup(lookupVal, table, col_index, true, false);
        }

        public static Cell VLOOKUP(string lookupVal, Cell[,] table, double col_index)
        {
            return Lookup(lookupVal, table, col_index, true, false);
        }

        public static Cell VLOOKUP(object lookupVal, Cell[,] table, double col_index)
        {
            return Lookup(lookupVal, table, col_index, true, false);
        }

        public static Cell VLOOKUP(Cell lookupVal, Cell[,] table, double col_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, col_index, true, !fuzzyLookup);
        }

        public static Cell VLOOKUP(double lookupVal, Cell[,] table, double col_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, col_index, true, !fuzzyLookup);
        }

        public static Cell VLOOKUP(string lookupVal, Cell[,] table, double col_index, bool fuzzyLookup)
        {
            return Lookup(lookupVal, table, col_index, true, !fuzzyLookup);
        }

        /// <summary>
        /// Unlike _HLOOKUP, this variant passes exact=true, so it returns a Cell only when a key
        /// matches.
        /// </summary>
        public static Cell _VLOOKUP(object lookupCell, Cell[,] table, double col_index)
        {
            return Lookup(lookupCell, table, col_index, true, true);
        }

        /// <summary>
        /// Numbers match only against a DoubleCell and strings only against a StringCell, where
        /// strings compare case-insensitively. A Cell argument uses Cell's == operator. Every other
        /// pairing returns false.
        /// </summary>
        private static bool CompareEqual(object value, Cell comp)
        {
            bool ret = false;
            if (value is double && comp is DoubleCell)
                ret = (double)value == (double)comp.RawData;
            else if (value is string && comp is StringCell)
                ret = 0 == System.Collections.CaseInsensitiveComparer.Default.Compare(value, comp.RawData);
            else if (value is Cell)
                ret = ((Cell)value) == comp;
            return ret;
        }
        
        /// <summary>
        /// Scans the key line and returns the Cell at the matched key position crossed with the
        /// one-based crossIndex, or null. When vertical is true, keys are table[0, i] and results
        /// are table[index, i]; otherwise keys are table[i, 0] and results are table[i, index].
        /// Each failure is logged, and conversion or comparison exceptions are rethrown after
        /// logging.
        /// </summary>
        public static Cell Lookup(object lookupVal, Cell[,] table, object crossIndex, bool vertical, bool exact)
        {
            Cell ret = null;
            if (table != null)
            {
                // Unwrapping lets a Cell lookup value use the same double and string comparisons
                // as a raw value.
                if (lookupVal is Cell) lookupVal = (lookupVal as Cell).RawData;
                int index = 0;
                // Converts the one-based crossIndex to a zero-based index. A crossIndex that is
                // neither double nor Cell leaves the index at 0, the first line.
                if (crossIndex is double)
                {
                    try
                    {
                        index = Convert.ToInt32(crossIndex) - 1;
                    }
                    catch (Exception ex)
                    {
                        // Logs the table's range bounds from its first and last cells before
                        // rethrowing, so the caller still sees the exception.
                        Cell.LogException(ex, "Lookup could not convert cross index:  index = " + crossIndex
                            + ", table = " + table[0, 0].Worksheet
                            + ContentModule.columnArray[table[0, 0].X] + table[0, 0].Y + ":"
                            + ContentModule.columnArray[table[(table.GetLength(0) - 1),
                                                              (table.GetLength(1) - 1)].X]
                            + table[(table.GetLength(0) - 1),
                                    (table.GetLength(1) - 1)].Y);
                        throw;
                    }
                }
                else if (crossIndex is Cell)
                {
                    try
                    {
                        index = Convert.ToInt32((crossIndex as Cell).RawData) - 1;
                    }
                    catch (Exception ex)
                    {
                        Cell.LogException(ex, "Lookup could not convert cross index:  index("
                            + ((Cell)crossIndex).Worksheet + ".("
                            + ((Cell)crossIndex).X + ","
                            + ((Cell)crossIndex).Y + ")) = "
                            + crossIndex + ", table = " + table[0, 0].Worksheet
                            + ContentModule.columnArray[table[0, 0].X] + table[0, 0].Y + ":"
                            + ContentModule.columnArray[table[(table.GetLength(0) - 1),
                                                              (table.GetLength(1) - 1)].X]
                            + table[(table.GetLength(0) - 1),
                                    (table.GetLength(1) - 1)].Y);
                        throw;
                    }
                }
                // Only the upper bound is checked here. An index at or past the cross dimension is
                // logged and yields null.
                if (index < (vertical ? table.GetLength(0) : table.GetLength(1)))
                {
                    // The number of keys to scan is the length of the dimension the keys run
                    // along.
                    int comparisons = vertical ? table.GetLength(1) : table.GetLength(0);
                    int i;
                    for (i = 0; i < comparisons; i++)
                    {
                        Cell c = vertical ? table[0, i] : table[i, 0];
                        try
                        {
                            // Numbers match only numeric keys. Strings are compared
                            // case-insensitively against the key's ToString(), so a string lookup
                            // can match a numeric key's text. In approximate mode the first key
                            // greater than the value steps i back by one. For keys 10, 20, 30 and
                            // lookup 25, key 30 stops the scan at i = 1, which selects the row of
                            // 20.
                            if ((lookupVal is double && c.RawData is double
                                     && Convert.ToDouble(c.RawData) == (double)lookupVal)
                                || (lookupVal is string && System.Collections.CaseInsensitiveComparer.Default.Compare(c.RawData.ToString(), (string)lookupVal) == 0))
                            { /* found it! */ break; }
                            else if (!exact && ((lookupVal is double
                                                 && c.RawData is double
                                                 && Convert.ToDouble(c.RawData) > (double)lookupVal)
                                                || (lookupVal is string && System.Collections.CaseInsensitiveComparer.Default.Compare(c.RawData.ToString(), (string)lookupVal) > 0)))
                            { /* passed where we should be, pull back by one and stop */ i--; break; }
                        }
                        catch (Exception ex)
                        {
                            Cell.LogException(ex, "Lookup failed with error:  index = " + crossIndex
                            + ", table = " + table[0, 0].Worksheet
                            + ContentModule.columnArray[table[0, 0].X] + table[0, 0].Y + ":"
                            + ContentModule.columnArray[table[(table.GetLength(0) - 1),
                                                              (table.GetLength(1) - 1)].X]
                            + table[(table.GetLength(0) - 1),
                                    (table.GetLength(1) - 1)].Y);
                            throw;
                        }
                    }
                    // When no key matched or passed the value, i ends at comparisons. When i became
                    // -1, the very first key already exceeded the lookup value; both leave ret null.
                    if (i >= 0 && i < comparisons)
                    {
                        // Picks the result from the matched line: for the keys 10, 20, 30 example
                        // with index 1, a vertical lookup returns table[1, 1].
                        ret = vertical ? table[index, i] : table[i, index];
                    }
                    if (ret == null && !exact && i == comparisons) // if we're not exact, and every key is below the value, use the last value (< previous > comparison)
                    {
                        ret = vertical ? table[index, comparisons - 1] : table[comparisons - 1, index];
                    }
                }
                else
                {
                    // Logs the out-of-range index with the table bounds. No exception is thrown,
                    // and the method returns null.
                    Cell.LogException(null, "Lookup has cross index outside bounds of table:  index = " + crossIndex
                        + ", table = " + table[0, 0].Worksheet
                        + ContentModule.columnArray[table[0, 0].X] + table[0, 0].Y + ":"
                        + ContentModule.columnArray[table[(table.GetLength(0) - 1),
                                                                    (table.GetLength(1) - 1)].X]
                        + table[(table.GetLength(0) - 1),
                                (table.GetLength(1) - 1)].Y);
                }
            }
            // A null table is logged here rather than thrown, and the method returns null.
            if (table == null)
            {
                Cell.LogException(null, "Lookup performed against null table: lookup = " + lookupVal.ToString()
                    + ", index = " + crossIndex);
            }
            else if (ret == null)
            {
                // Covers exact lookups with no matching key and approximate lookups whose first
                // key already exceeds the value, such as a lookup of 5 against keys 10, 20, 30.
                Cell.LogException(null, "Lookup could not find match: lookup = " + lookupVal.ToString()
                    + ", index = " + crossIndex
                    + ", table = " + table[0, 0].Worksheet
                    + ContentModule.columnArray[table[0, 0].X] + table[0, 0].Y + ":"
                    + ContentModule.columnArray[table[(table.GetLength(0) - 1),
                                                        (table.GetLength(1) - 1)].X]
                    + table[(table.GetLength(0) - 1),
                            (table.GetLength(1) - 1)].Y);
            }
            return ret;
        }

        #region Math

        public static double ABS(double number)
        {
            return Math.Abs(number);
        }

        /// <summary>
        /// Only DoubleCell entries are tested, using DoubleCell's == operator with a double. The
        /// count comes back as a double for use in formulas.
        /// </summary>
        public static double COUNTIF(Cell[] range, double number)
        {
            double count = 0;
            foreach (Cell c in range)
            {
                DoubleCell d = c as DoubleCell;
                if (d != null)
                {
                    if (d == number)
                        count++;
                }
            }
            return count;
        }

        public static double COUNTIF(Cell[] range, string val)
        {
            double count = 0;
            foreach (Cell c in range)
            {
                // Relies on Cell's == operator with a string. Every cell is tested, not only
                // StringCell entries.
                if (c == val)
                    count++;
            }
            return count;
        }

        public static double COUNTIF(Cell[] range, Cell val)
        {
            double count = 0;
            foreach (Cell c in range)
            {
                if (c == val)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Walks every position of the two-dimensional range, with the same DoubleCell filter as
        /// the one-dimensional form.
        /// </summary>
        public static double COUNTIF(Cell[,] range, double number)
        {
            double count = 0;
            for (int x = 0; x < range.GetLength(0); x++)
            {
                for (int y = 0; y < range.GetLength(1); y++)
                {
                    Cell c = range[x, y];
                    DoubleCell d = c as DoubleCell;
                    if (d != null)
                    {
                        if (d == number)
                            count++;
                    }    
                }
            }
            return count;
        }

        public static double COUNTIF(Cell[,] range, string val)
        {
            double count = 0;
            for (int x = 0; x < range.GetLength(0); x++)
            {
                for (int y = 0; y < range.GetLength(1); y++)
                {
                    Cell c = range[x, y];
                    if (c == val)
                        count++;
                }
            }
            return count;
        }

        public static double COUNTIF(Cell[,] range, Cell val)
        {
            double count = 0;
            for (int x = 0; x < range.GetLength(0); x++)
            {
                for (int y = 0; y < range.GetLength(1); y++)
                {
                    Cell c = range[x, y];
                    if (c == val)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Rounds up to the next multiple, and a zero multiple returns the number unchanged. For
        /// example, CEILING(7, 5) gives ceil(1.4) * 5 = 10.
        /// </summary>
        public static double CEILING(double number, double multiple)
        {
            return multiple == 0 ? number : (Math.Ceiling((number / multiple))) * multiple;
        }

        public static double EXP(double number)
        {
            return Math.Pow(Math.E, number);
        }

        /// <summary>
        /// Rounds down to a multiple. For example, FLOOR(7, 5) gives floor(1.4) * 5 = 5. A zero
        /// multiple is divided by like any other value.
        /// </summary>
        public static double FLOOR(double number, double multiple)
        {
            double i = Math.Floor(number / multiple);
            return i * multiple;
        }

        /// <summary>
        /// The natural logarithm, taken through the two-argument Math.Log with base e.
        /// </summary>
        public static double LN(double number)
        {
            return Math.Log(number, Math.E);
        }

        public static double LOG(double number, double logBase)
        {
            return Math.Log(number, logBase);
        }

        public static double LOG(double number)
        {
            return Math.Log(number, 10);
        }

        public static double POWER(double number, double exponent)
        {
            return Math.Pow(number, exponent);
        }

        /// <summary>
        /// Math.Round with digits uses round-half-to-even, so ROUND(2.5, 0) gives 2. Digit counts
        /// outside 0 to 15 throw ArgumentOutOfRangeException.
        /// </summary>
        public static double ROUND(double number, double digits)
        {
            return Math.Round(number, Convert.ToInt32(digits));
        }

        public static double ROUNDUP(double number, double digits)
        {
            // Adding just under half a unit of the last kept digit pushes any remainder up. For
            // example, ROUNDUP(2.31, 1) adds 0.049999999 to give 2.359999999, which rounds to 2.4.
            // A value already at that precision stays put: 2.3 becomes 2.349999999 and rounds to
            // 2.3.
            return Math.Round(number + (4.9999999 * Math.Pow(10, -(digits + 1))), Convert.ToInt32(digits));
        }

        public static double ROUNDDOWN(double number, double digits)
        {
            // Mirror of ROUNDUP. For example, ROUNDDOWN(2.39, 1) subtracts 0.049999999 to give
            // 2.340000001, which rounds to 2.3.
            return Math.Round(number - (4.9999999 * Math.Pow(10, -(digits + 1))), Convert.ToInt32(digits));
        }

        public static double SQRT(double number)
        {
            return Math.Sqrt(number);
        }

        public static double SUM(params Cell[] cells)
        {
            double d = 0;
            foreach (Cell c in cells)
                d += Convert.ToDouble(c.RawData);
            return d;
        }
        public static double SUM(params double[] cells)
        {
            double d = 0;
            foreach (double c in cells)
                d += c;
            return d;
        }
        /// <summary>
        /// Lets two or three separate ranges be summed in one call by adding the sums of each
        /// range.
        /// </summary>
        public static double SUM(Cell[] a, Cell[] b)
        {
            return SUM(a) + SUM(b);
        }
        public static double SUM(Cell[] a, Cell[] b, Cell[] c)
        {
            return SUM(a) + SUM(b) + SUM(c);
        }

        /// <summary>
        /// The % operator keeps the sign of the dividend, so MOD(-7, 3) gives -1. The int overload
        /// throws DivideByZeroException for a zero divisor, while the double overload returns NaN.
        /// </summary>
        public static double MOD(double number, double divisor)
        {
            return number % divisor;
        }
        public static int MOD(int number, int divisor)
        {
            return number % divisor;
        }

        /// <summary>
        /// Divides the sum by the count, so an empty list gives 0 / 0, which is NaN.
        /// </summary>
        public static double AVERAGE(params Cell[] cells)
        {
            return SUM(cells) / cells.Length;
        }
        public static double AVERAGE(params double[] cells)
        {
            return SUM(cells) / cells.Length;
        }
        /// <summary>
        /// Multiplies all values and takes the n-th root. For example, cells 2 and 8 give 16^(1/2)
        /// = 4.
        /// </summary>
        public static double GEOMEAN(params Cell[] cells)
        {
            double d = 1;
            foreach (Cell c in cells)
                d *= Convert.ToDouble(c.RawData);
            return Math.Pow(d, (1.0 / cells.Length));
        }

        /// <summary>
        /// Seeds the running maximum with the first element, so an empty list throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double MAX(params Cell[] cells)
        {
            double maximum = Convert.ToDouble(cells[0].RawData);
            foreach (Cell c in cells)
                maximum = maximum < Convert.ToDouble(c.RawData) ? Convert.ToDouble(c.RawData) : maximum;
            return maximum;
        }
        public static double MAX(params double[] numbers)
        {
            double maximum = numbers[0];
            foreach (double n in numbers)
                maximum = maximum < n ? n : maximum;
            return maximum;
        }
        /// <summary>
        /// Seeding with the separate number lets an empty cell list return that number.
        /// </summary>
        public static double MAX(double number, params Cell[] cells)
        {
            double maximum = number;
            foreach (Cell c in cells)
                maximum = maximum < Convert.ToDouble(c.RawData) ? Convert.ToDouble(c.RawData) : maximum;
            return maximum;
        }
        public static double MAX(Cell c, params double[] numbers)
        {
            double maximum = Convert.ToDouble(c.RawData);
            foreach (double n in numbers)
                maximum = maximum < n ? n : maximum;
            return maximum;
        }
        /// <summary>
        /// Copies the cell values into a new array before sorting, so the caller's cells are not
        /// reordered.
        /// </summary>
        public static double MEDIAN(params Cell[] cells)
        {
            double[] values = new double[cells.Length];
            // copy the array
            int i;
            for (i = 0; i < cells.Length; i++)
            {
                values[i] = Convert.ToDouble(cells[i].RawData);
            }
            Array.Sort(values);
            double median = 0;
            // An even count averages the two middle values. For example, 3, 1, 2, 4 sorts to 1, 2,
            // 3, 4, and index 2 gives (2 + 3) / 2 = 2.5. An empty list takes this branch and
            // throws on values[-1].
            if (values.Length % 2 == 0) // even amount
            {
                int index = values.Length / 2;
                median = (values[index - 1] + values[index]) / 2;
            }
            else // odd amount
            {
                int index = values.Length / 2;
                median = values[index];
            }
            return median;
        }

        /// <summary>
        /// Seeds the running minimum with the first element, so an empty list throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double MIN(params double[] numbers)
        {
            double minimum = numbers[0];
            foreach (double d in numbers)
                minimum = minimum > d ? d : minimum;
            return minimum;
        }
        public static double MIN(params Cell[] cells)
        {
            double minimum = Convert.ToDouble(cells[0].RawData);
            foreach (Cell c in cells)
                minimum = minimum > Convert.ToDouble(c.RawData) ? Convert.ToDouble(c.RawData) : minimum;
            return minimum;
        }
        public static double MIN(double number, params Cell[] cells)
        {
            double minimum = number;
            foreach (Cell c in cells)
                minimum = minimum > Convert.ToDouble(c.RawData) ? Convert.ToDouble(c.RawData) : minimum;
            return minimum;
        }
        public static double MIN(Cell c, params double[] numbers)
        {
            double minimum = Convert.ToDouble(c.RawData);
            foreach (double d in numbers)
                minimum = minimum > d ? d : minimum;
            return minimum;
        }

        /// <summary>
        /// Internal rate of return (manual)
        /// </summary>
        /// <param name="cells">the amounts to be compared to figure out the IRR</param>
        public static double IRR(params Cell[] cells)
        {
            // Starts the search from a guess of 10%.
            return IRR(cells, 0.10);
        }

        /// <summary>
        /// Internal rate of return (manual)
        /// </summary>
        /// <param name="cells">the amounts to be compared to figure out the IRR</param>
        /// <param name="guess">the initial guess at IRR</param>
        public static double IRR(Cell[] cells, double guess)
        {
            // The search keeps rate_low and rate_high as a bracket around the root. toggle records
            // that a negative NPV has been seen, and once set it switches from expanding the rate
            // to bisecting.
            double rate = guess;
            double NPVnew = 0;
            double rate_high = 0;
            double rate_low = 0;
            bool toggle = false;
            int limit = 0;
            // Stops when |NPV| falls to 1e-6 or below, or after 50 adjustments. The || is not
            // used, so when the first test fails, limit is not incremented.
            while (Math.Abs(NPVnew = NPV(rate, cells)) > 0.000001 && limit++ < 50)
            {
                // A negative NPV means the rate is too high, so the search bisects toward
                // rate_low. A positive NPV moves the rate up. This suits cash flows whose NPV
                // falls as the rate rises, such as a negative first amount followed by positive
                // ones.
                if (NPVnew < 0)
                {
                    toggle = true;
                    rate_high = rate;
                    rate = (rate_high + rate_low) / 2;
                }
                else if (!toggle)
                {
                    rate_low = rate;
                    // Until a negative NPV has been seen, the rate grows by half each step. For
                    // example, 0.10 becomes 0.15 and then 0.225.
                    rate = rate * 1.5;
                    rate_high = rate;
                }
                else
                {
                    rate_low = rate;
                    rate = (rate_high + rate_low) / 2;
                }
            }
            // limit exceeds 50 only when the loop ended by exhausting its 50 steps, so -1 signals
            // no convergence.
            if (limit > 50) return -1;
            return rate;
        }

        /// <summary>
        /// Net Present Value
        /// </summary>
        /// <param name="rate">the rate per period</param>
        /// <param name="cells">the amounts constituting the net present value</param>
        public static double NPV(double rate, params Cell[] cells)
        {
            // Discounts the first amount by one full period. This scales the result by 1/(1 +
            // rate) but does not move the rate at which NPV is zero, which is what IRR searches
            // for.
            double value = 0;
            int period = 1;
            foreach (Cell c in cells)
            {
                // For example, rate 0.1 with a single amount of 110 gives 110 / 1.1 = 100.
                value += Convert.ToDouble(c.RawData) / System.Math.Pow(1 + rate, period++);
            }
            return value;
        }
        /// <summary>
        /// Net Present Value
        /// </summary>
        /// <param name="rate">the rate per period</param>
        /// <param name="incomes">the amounts constituting the net present value</param>
        public static double NPV(double rate, params double[] incomes)
        {
            double value = 0;
            int period = 1;
            foreach (double income in incomes)
            {
                value += income / System.Math.Pow(1 + rate, period++);
            }
            return value;
        }

        #endregion

        #region Date

        /// <summary>
        /// Dates are represented as DateTime tick counts. An invalid year, month or day combination
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static long DATE(double year, double month, double day)
        {
            DateTime dt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
            return dt.Ticks;
        }
        public static long DATE(string year, string month, string day)
        {
            DateTime dt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
            return dt.Ticks;
        }

        public static long DATEVALUE(string date)
        {
            DateTime dt = DateTime.Now;
            try
            {
                // Tries DefaultCulture's date format first. If that fails, it retries with
                // Culture. A failure in the second attempt propagates to the caller.
                dt = Convert.ToDateTime(date, ContentModule.ActiveModule.DefaultCulture.DateTimeFormat);
            }
            catch (Exception)
            {
                dt = Convert.ToDateTime(date, ContentModule.ActiveModule.Culture.DateTimeFormat);

            }
            return dt.Ticks;
        }
        public static long DATEVALUE(object date)
        {
            DateTime dt = DateTime.Now;
            try
            {
                dt = Convert.ToDateTime(date, ContentModule.ActiveModule.DefaultCulture.DateTimeFormat);
            }
            catch (Exception)
            {
                dt = Convert.ToDateTime(date, ContentModule.ActiveModule.Culture.DateTimeFormat);

            }
            return dt.Ticks;
        }

        /// <summary>
        /// Ticks arrive as a double. For present-day dates a double holds the count to within about
        /// a hundred ticks, far under a second, so the calendar fields come through unchanged.
        /// </summary>
        public static int YEAR(double ticks)
        {
            DateTime dt = new DateTime(Convert.ToInt64(ticks));
            return dt.Year;
        }

        public static int MONTH(double ticks)
        {
            DateTime dt = new DateTime(Convert.ToInt64(ticks));
            return dt.Month;
        }

        public static int DAY(double ticks)
        {
            DateTime dt = new DateTime(Convert.ToInt64(ticks));
            return dt.Day;
        }

        /// <summary>
        /// Includes the current local time of day, unlike DATE and date-only text parsed by
        /// DATEVALUE, which fall at midnight.
        /// </summary>
        public static long TODAY()
        {
            return DateTime.Now.Ticks;
        }

        #endregion

        #region exceptionhandling

        /// <summary>
        /// Exact equality works because Bogus is the same constant every time.
        /// </summary>
        public static bool ISERR(double number)
        {
            return number == Bogus;
        }

        /// <summary>
        /// Case-sensitive, so only "NA" passes here, while IsUnText also accepts other casings.
        /// </summary>
        public static bool ISERR(string val)
        {
            return val == UnText;
        }

        #endregion

        # region Status_Retrieval

        /// <summary>
        /// Runs the query over OLE DB and returns only the first column of the first row. The using
        /// blocks close the connection and dispose the adapter even when Fill throws.
        /// </summary>
        public static object SqlRequest(string connectString, string outputRef, object driverPrompt, string query)
        {
            object ret = Bogus;
            using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectString))
            {
                conn.Open();
                using (System.Data.OleDb.OleDbDataAdapter ad = new System.Data.OleDb.OleDbDataAdapter())
                {
                    ad.SelectCommand = new System.Data.OleDb.OleDbCommand(query, conn);
                    // Allows the query up to 300 seconds before it times out.
                    ad.SelectCommand.CommandTimeout = 300;
                    // execute the query
                    System.Data.DataSet ds = new System.Data.DataSet();
                    ad.Fill(ds);

                    // With no tables or no rows, ret keeps its Bogus preset.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        ret = ds.Tables[0].Rows[0][0];

                    // A database NULL also becomes Bogus, so callers can test every empty result
                    // with ISERR or IsBogus.
                    if (ret == null || ret.GetType() == typeof(DBNull))
                        ret = XCel.Bogus;

                }
            }
            return ret;
        }

        # endregion

        #region Misc. Constants
        /// <summary>
        /// Text sentinel returned for a missing text value and tested by ISERR(string).
        /// </summary>
        public static string UnText { get { return "NA"; } }
        /// <summary>
        /// Case-insensitive, so "NA", "na" and "Na" all count.
        /// </summary>
        public static bool IsUnText(string text) { return System.Collections.CaseInsensitiveComparer.Default.Compare(text, "na") == 0; }

        /// <summary>
        /// These literals always produce the same double, so exact == comparisons against them
        /// hold. VALUE fails with Bogus.
        /// </summary>
        public static double Bogus { get { /*BOGUS*/return -100000000000000000000000.0; } }
        /// <summary>
        /// Requires a double RawData, so a string cell never matches the sentinel.
        /// </summary>
        public static bool IsBogus(Cell c) { return c.RawData is double && Convert.ToDouble(c.RawData) == XCel.Bogus; }
        
        /// <summary>
        /// A second numeric sentinel, separate from Bogus, tested by IsUnNumber through exact
        /// equality.
        /// </summary>
        public static double UnNumber { get { /*UNUMBER*/return -200000000000000000000000.0; } }
        public static bool IsUnNumber(Cell c) { return c.RawData is double && Convert.ToDouble(c.RawData) == XCel.UnNumber; }
        #endregion
    }
}
