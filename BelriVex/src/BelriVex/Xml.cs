/*
 * Reads values out of XML files by XPath. Documents are loaded once per file name through
 * GetDocument and kept in a static dictionary. QueryDefault is the core string lookup;
 * QueryNDefault adds numeric validation on top of it, and QueryMultiple fans a wildcard path out
 * over a CSV list. Most failures are reported through Cell.LogException and yield a default, while
 * argument type errors and errors raised during loading or querying are thrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using LorviVio.ContentLoader;
using LorviVio.Xml;
using System.Xml;

namespace BelriVex
{
  [Version(1, @"$Revision: $")]
  public class Xml
  {
    /// <summary>
    /// Accepts an optional sign and up to 16 digits on each side of an optional point, e.g. "-12.5"
    /// or ".75", but no exponents, separators or whitespace.
    /// </summary>
    private static Regex reDouble               = new Regex(@"^[+-]?((\d{1,16}(\.\d{0,16})?)|(\.\d{1,16}))$");

    /// <summary>
    /// Keyed by the file name exactly as passed, with the default case-sensitive comparer, so
    /// different spellings load separate copies.
    /// </summary>
    private static Dictionary<string, CachedDocument> docLookup = new Dictionary<string,CachedDocument> ();

    #region Logging
    /// <summary>
    /// Holds the last result written per XPath, so an unchanged xpath and result pair is logged
    /// once.
    /// </summary>
    private static Dictionary<string, string> loggedWarnings = new Dictionary<string, string>();

    private static void LogWarning(string xpath, string results, StackTrace trace)
    {
      var targetPath = System.IO.Path.Combine(ContentModule.ActiveModule.WorkingDirectory
                                                , "XmlWarning.log");

      using (StreamWriter sw = File.AppendText(targetPath))
      {
        lock (sw)
        {
          if (!loggedWarnings.ContainsKey(xpath) || loggedWarnings[xpath] != results)
          {
            if (loggedWarnings.ContainsKey(xpath))
            {
              loggedWarnings[xpath] = results;
            }
            else
            {
              loggedWarnings.Add(xpath, results);
            }
            sw.WriteLine("{0} Xml.Query({1}) \r\n              from cell, {2}, \r\n              returned {3}\r\n",
                          DateTime.Now.ToString("ddMMMyy HH:mm"),
                          xpath,
                          Cell.CurrentCell,
                          string.IsNullOrEmpty(results) ? "no data" : "'" + results + "'");
          }
        }
      }
      #endregion
    }

    public static string ArrayXp
    {
      get { return "//infrastructure[@name='{0}']"; }
    }
    
    /// <summary>
    /// {0} is the infrastructure name and {1} the hardDrive id; the path climbs to the
    /// infrastructure's parent to reach sibling hardDrive elements.
    /// </summary>
    public static string DiskXp
    {
      get { return "//infrastructure[@name='{0}']/../hardDrive[@id='{1}']"; }
    }

    /// <summary>
    /// Uses default value an empty string ("")
    /// </summary>
    public static string Query(object dataModel, object xpath)
    {
      return QueryDefault(dataModel, xpath, "");
    }

    public static string QueryDefault(object filename, object xpath, string defaultVal)
    {
      if (filename is Cell) filename = (filename as Cell).RawData;
      if (xpath is Cell) xpath = (xpath as Cell).RawData;

      string retVal = defaultVal;
      if (filename is string && xpath is string)
      {
        try
        {
          var doc = GetDocument(filename as string);
          if (doc != null)
          {
            // The indexer can give null when the path does not resolve; that is logged below and
            // null is still returned.
            retVal = doc[(string)xpath];
          }
          else
          {
            var text = "Xml.QueryDefault could not find " + filename;
            Cell.LogException(null, text);
          }
          if (retVal == null)
          {
            var text = "Xml.QueryDefault could not resolve, " + xpath
                        + ", in file, " + filename;
            Cell.LogException(null, text);
          }
          else if (retVal == "" || retVal.Contains(","))
          {
            // An empty match becomes the default unless the default is null, so QueryNDefault
            // still sees "" and rejects it.
            if (retVal == "" && defaultVal != null)
            {
              retVal = defaultVal;
            }
          }
        }
        catch (Exception ex)
        {
          var msg = "Could not load DataModel, " + filename;
          Cell.LogException(ex, msg);
          // The exception is logged and rethrown wrapped, so callers see the load message even
          // when XPath evaluation failed.
          throw new Exception(msg, ex);
        }
      }
      else
      {
        // ParamName names xpath whenever filename is a string, otherwise filename, even if both
        // are wrong.
        throw new ArgumentException("Xml.QueryDefault - One or more arguments are of invalid type.",
                                    (filename is string) ? "xpath" : "filename");
      }
      return retVal;
    }

    public static double QueryN(object filename, object xpath)
    {       
      return QueryNDefault(filename, xpath, -1);
    }

    public static double QueryNumeric(object filename, object xpath)
    {       
      return QueryNDefault(filename, xpath, -1);
    }

    public static double QueryNDefault(object filename, object xpath, double defaultVal)
    {
      double retVal = defaultVal;
      // With a null default, an empty match stays "" and a missing document gives null, so both
      // fail the check and fall back to defaultVal.
      string temp = Xml.QueryDefault(filename, xpath, null);

      if (temp != null && reDouble.Match(temp).Success)
      {
        // Invariant culture makes '.' the decimal separator whatever the machine settings,
        // matching the regex.
        retVal = Convert.ToDouble(temp, NumberFormatInfo.InvariantInfo);
      } else {
        var text = "Xml.QueryNumeric could not convert, " + temp
                    + ", derived from, " + xpath
                    + ", in file, " + filename;
        Cell.LogException(null, text);
      }
      return retVal;
    }

    public static string QueryMultiple(object filename, object xpath, object csv)
    {
      if (xpath is Cell) xpath = (xpath as Cell).RawData;
      if (csv is Cell) csv = (csv as Cell).RawData;

      string retVal = "";
      // A '*' at position 0 is not treated as a wildcard. Example: xpath "//a[@id='*']" with csv
      // "x,y" queries both ids and joins the results as "rx,ry".
      if ((xpath as string).IndexOf("*") > 0)
      {
        string[] splitCsv = (csv as string).Split(new char[] { ',' });
        foreach (string item in splitCsv)
        {
          string xp = (xpath as string).Replace("*", item);
          retVal += Xml.Query(filename, xp) + ",";
        }
        if(retVal.EndsWith(","))
        {
          // Only the loop's final separator is stripped; empty results keep their commas, e.g.
          // ",ry".
          retVal = retVal.Substring(0, retVal.LastIndexOf(","));
        }
      }
      else
      {
        retVal = Xml.Query(filename, xpath as string);
      }
      return retVal;
    }

    internal static CachedDocument GetDocument(string file)
    {
      if (!docLookup.ContainsKey(file))
      {
        // The file is found as CachedDocument finds it, in the module's folder or the data model
        // folder. It is cached only if it exists; a missing file is not remembered, so later calls
        // check the disk again.
        CachedDocument doc = new CachedDocument(file);
        if (doc.Filename != null)
        {
          docLookup.Add(file, doc);
        }
        else
        {
          Cell.LogException(new FileNotFoundException(), "Cannot find " + file);
          // Callers handle the null: QueryDefault logs it again, and QueryRaw passes it on.
          return null;
        }
      }
      return docLookup[file];
    }

    /// <summary>
    /// Returns the whole node list rather than one value; null for a missing file, while an invalid
    /// xpath makes SelectNodes throw.
    /// </summary>
    internal static XmlNodeList QueryRaw(string filename, string xpath)
    {
      var doc = Xml.GetDocument(filename);
      if (doc != null)
        return  doc.Document.SelectNodes(xpath);
      else
        return null;
    }
  }
}
