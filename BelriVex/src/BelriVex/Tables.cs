/*
 * Table lookups that all hand off to XCel.Lookup and differ only in two boolean flags and in how
 * the table is supplied. The fourth argument is true in every xVLookup and false in every
 * xHLookup. The fifth is true only in the Exact variants. Each lookup has a Cell[,] overload and a
 * Cell overload; the Cell overload reads the cell's RawData text as a table name and resolves it
 * through GetTable first.
 */
using System;

using LorviVio.ContentLoader;

namespace BelriVex
{
  [Version(1, @"$Revision: $")]
  public class Tables
  {
    public static Cell[,] GetTable(string tableName)
    {
      // The name is first mapped to a range, then that range is read as a two-dimensional cell
      // grid.
      return ContentModule.GetTable(ContentModule.GetRangeById(tableName));
    }

    public static Cell xVLookup(object lookupVal, Cell[,] table, object tableColumn)
    {
      return XCel.Lookup(lookupVal, table, tableColumn, true, false);
    }

    public static Cell xVLookup(object lookupVal, Cell tableCell, object tableColumn)
    {
      // RawData is converted with ToString, so a null RawData throws here before any lookup runs.
      return XCel.Lookup(lookupVal, GetTable(tableCell.RawData.ToString()), tableColumn, true, false);
    }

    public static Cell xVLookupExact(object lookupVal, Cell[,] table, object tableColumn)
    {
      return XCel.Lookup(lookupVal, table, tableColumn, true, true);
    }

    public static Cell xVLookupExact(object lookupVal, Cell tableCell, object tableColumn)
    {
      return XCel.Lookup(lookupVal, GetTable(tableCell.RawData.ToString()), tableColumn, true, true);
    }

    public static Cell xHLookup(object lookupVal, Cell[,] table, object tableRow)
    {
      return XCel.Lookup(lookupVal, table, tableRow, false, false);
    }

    public static Cell xHLookup(object lookupVal, Cell tableCell, object tableRow)
    {
      return XCel.Lookup(lookupVal, GetTable(tableCell.RawData.ToString()), tableRow, false, false);
    }

    public static Cell xHLookupExact(object lookupVal, Cell[,] table, object tableRow)
    {
      return XCel.Lookup(lookupVal, table, tableRow, false, true);
    }

    public static Cell xHLookupExact(object lookupVal, Cell tableCell, object tableRow)
    {
      return XCel.Lookup(lookupVal, GetTable(tableCell.RawData.ToString()), tableRow, false, true);
    }
  }
}
