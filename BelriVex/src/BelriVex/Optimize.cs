/*
 * Chooses the disk model with the lowest price per unit of capacity from an XML data model for a
 * named storage array, and returns its id or a text message. Both methods resolve their
 * spreadsheet-style arguments through XCel.Resolve and check that the data file exists, relative
 * to the current directory. They then keep the hardDrive node with the lowest basePrice divided by
 * capacity. Neither method throws: a missing file gives a FileNotFound text naming the working
 * directory, and any exception gives an Error text.
 */
using System;

using System.Globalization;
using System.IO;
using System.Xml;
using LorviVio;
using LorviVio.ContentLoader;
using LorviVio.Xml;

namespace BelriVex
{
    public class Optimize
    {
        public static string OptimalDisk(object dataModel, object arrayModel, object tier)
        {
            string resultantModel = XCel.UnText;
            try
            {
                string data = XCel.Resolve<string>(dataModel);
                string arrayName = XCel.Resolve<string>(arrayModel);
                // Convert.ToInt32 rounds the resolved double to the nearest integer, with halves
                // going to the even neighbour, so 2.5 selects tier 2.
                int tierNumber = System.Convert.ToInt32(XCel.Resolve<double>(tier));

                if (File.Exists(data))
                {
                    // Candidates are hardDrive siblings of the named infrastructure element that
                    // have positive capacity, no withdrawn child and a matching tier; the
                    // positive-capacity filter keeps the division below finite.
                    string xpath = string.Format("//infrastructure[@name='{0}']/../hardDrive[capacity>0][not (withdrawn)][tier={1}]",
                        arrayName, tierNumber);
                    double lowestCost = Double.MaxValue;
                    XmlNodeList nodeMatches = Xml.QueryRaw(data, xpath);
                    foreach (XmlNode node in nodeMatches)
                    {
                        double diskCapacity = Convert.ToDouble(node["capacity"].FirstChild.Value, NumberFormatInfo.InvariantInfo);
                        double diskPrice = Convert.ToDouble(node["basePrice"].FirstChild.Value, NumberFormatInfo.InvariantInfo);
                        double cost = diskPrice / diskCapacity;

                        // The strict comparison keeps the first node on ties; for example, 200/4 =
                        // 50 then 300/10 = 30 picks the second disk, and no candidates at all
                        // leaves XCel.UnText.
                        if (cost < lowestCost)
                        {
                            lowestCost = cost;
                            resultantModel = node.Attributes["id"].Value;
                        }
                    }

                }
                else
                {
                    resultantModel = "FileNotFound: '" + data + "' (CWD = '" + System.IO.Directory.GetCurrentDirectory() + "')";
                }
            }
            catch (Exception e)
            {
                resultantModel = "Error: "+e.Message;
            }
            return resultantModel;
        }
        public static string OptimalDisk2(object dataModel, object arrayModel, object diskList)
        {
            string resultantModel = XCel.UnText;
            try
            {
                string data = XCel.Resolve<string>(dataModel);
                string arrayName = XCel.Resolve<string>(arrayModel);
                // Ids are split on commas without trimming, and the value returned is the id as
                // listed rather than one read back from the node.
                string[] disks = XCel.Resolve<string>(diskList).Split(',');

                if (File.Exists(data))
                {
                    double lowestCost = Double.MaxValue;
                    foreach (string diskType in disks)
                    {
                        string xpath = string.Format("//infrastructure[@name='{0}']/../hardDrive[@id='{1}']", arrayName, diskType);
                        // An id with no matching node leaves nothing at index 0, so the capacity
                        // read throws and the catch turns it into the Error text.
                        XmlNode node = Xml.QueryRaw(data, xpath)[0];
                        double diskCapacity = Convert.ToDouble(node["capacity"].FirstChild.Value, NumberFormatInfo.InvariantInfo);
                        double diskPrice = Convert.ToDouble(node["basePrice"].FirstChild.Value, NumberFormatInfo.InvariantInfo);
                        double cost = diskPrice / diskCapacity;

                        if (cost < lowestCost)
                        {
                            lowestCost = cost;
                            resultantModel = diskType;
                        }
                    }

                }
                else
                {
                    resultantModel = "FileNotFound: '" + data + "' (CWD = '" + System.IO.Directory.GetCurrentDirectory() + "')";
                }
            }
            catch (Exception e)
            {
                resultantModel = "Error: " + e.Message;
            }
            return resultantModel;
        }
    }
}
