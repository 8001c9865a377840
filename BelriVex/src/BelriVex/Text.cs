/*
 * String helpers that accept plain values or Cells, unwrapping a Cell to its RawData first, plus
 * two helpers that pick one item out of a comma-separated string.
 */
using System;

using LorviVio.ContentLoader;

namespace BelriVex
{
  [Version(1, @"$Revision: $")]
  public class Text
  {
    public static string xReplace(object source, string toReplace, string replaceWith)
    {
      if (source is Cell) source = (source as Cell).RawData;

      // The as cast yields null for a non-string source, such as a number, so that case throws
      // here.
      return (source as string).Replace(toReplace, replaceWith);
    }

    public static bool Contains(object searchFor, object searchIn)
    {
      if (searchFor is Cell) searchFor = (searchFor as Cell).RawData;
      if (searchIn is Cell) searchIn = (searchIn as Cell).RawData;

      return (searchIn as string).Contains(searchFor as string);
    }

    public static string IndexCsv(string csv, int index)
    {
      string retStr = "";

      // Split keeps empty items, so for "a,,b" index 1 gives "", and index 5 gives the empty
      // default.
      string[] items = csv.Split(',');
      if (index >= 0 && index < items.Length)
      {
        retStr = items[index];
      }

      return retStr;
    }

    public static double IndexCsvAsNumeric(string csv, int index)
    {
      double retVal = XCel.Bogus;

      string[] items = csv.Split(',');
      if (index >= 0 && index < items.Length)
      {
        if (!Double.TryParse(items[index], out retVal))
        {
          // TryParse sets retVal to 0 on failure, so Bogus has to be restored.
          retVal = XCel.Bogus;
        }
      }

      return retVal;
    }
  }
}
