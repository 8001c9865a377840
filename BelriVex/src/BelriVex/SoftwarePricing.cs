/*
 * Reads software licensing data from an XML data model and turns it into spreadsheet-facing
 * results: descriptive attributes, a consistency warning, and licence or support costs for a given
 * capacity. Each method resolves its arguments with XCel.Resolve and builds an XPath over software
 * elements, matched by array plus either technology or id. Instead of throwing, the methods fall
 * back to XCel.UnText, a message or a sentinel number. SwCost and SwSupportCost share
 * ComputePricingModel, which reads the software's model attribute and applies one of four tiered
 * price schemes to its price children.
 */
using System;
using System.Linq;

using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using LorviVio.ContentLoader;

namespace BelriVex
{
    public class SoftwarePricing
    {

        public static string SwName(object dataModel, object technology, object arrayName)
        {
            // Only the first software element matching both technology and array is read; a
            // missing or empty name attribute returns XCel.UnText.
            string xpath = string.Format("(//software[technology='{0}'][array='{1}'])[1]/@name", XCel.Resolve<string>(technology), XCel.Resolve<string>(arrayName));
            string val = Xml.QueryDefault(dataModel, xpath, null);
            if (!string.IsNullOrEmpty(val))
                return val;
            return XCel.UnText;
        }

        public static string SwModel(object dataModel, object technology, object arrayName)
        {
            string xpath = string.Format("(//software[technology='{0}'][array='{1}'])[1]/@model", XCel.Resolve<string>(technology), XCel.Resolve<string>(arrayName));
            string val = Xml.QueryDefault(dataModel, xpath, null);
            if (!string.IsNullOrEmpty(val))
                return val;
            return XCel.UnText;
        }

        public static string SwOldModel(object dataModel, object technology, object arrayName)
        {
            // Returns the price attribute of the first matching software element, or XCel.UnText
            // when that attribute is absent or empty.
            string xpath = string.Format("(//software[technology='{0}'][array='{1}'])[1]/@price", XCel.Resolve<string>(technology), XCel.Resolve<string>(arrayName));
            string val = Xml.QueryDefault(dataModel, xpath, null);
            if (!string.IsNullOrEmpty(val))
                return val;
            return XCel.UnText;
        }

        public static string SwWarning(object dataModel, object technology, object arrayName)
        {
            try
            {
                string data = XCel.Resolve<string>(dataModel);
                // Unlike the lookups above, this selects every matching element, so duplicates can
                // be reported.
                string xpath = string.Format("//software[technology='{0}'][array='{1}']", XCel.Resolve<string>(technology), XCel.Resolve<string>(arrayName));
                LorviVio.Xml.CachedDocument doc = Xml.GetDocument(data);
                if (doc != null)
                {
                    XmlNodeList nodes = doc.Document.SelectNodes(xpath);

                    // The checks run in order, so duplicates are reported before a missing model
                    // or unit; zero matches fails every check and returns OK.
                    if (nodes.Count > 1)
                        return "Multiple pricing models for given technology and array in data model.";
                    else if (nodes.Count == 1 && nodes[0].Attributes["model"] == null)
                        return "No pricing model defined!";
                    else if (nodes.Count == 1 && nodes[0].Attributes["unit"] == null)
                        return "No pricing unit defined!";
                    else
                        return "OK";

                }
                return "Data model not found";
            }
            catch (Exception e)
            {
                return "#Error: " + e.Message;
            }
        }

        public static double SwCost(object dataModel, object swName, object array, object tier)
        {
            // A null attribute name makes ComputePricingModel read each price element's own text
            // as the price.
            return ComputePricingModel(dataModel, swName, array, tier, null);
        }

        public static double SwSupportCost(object dataModel, object swName, object array, object tier)
        {
            // Reads the support attribute of each price element instead of its text, with the same
            // tier rules as SwCost.
            return ComputePricingModel(dataModel, swName, array, tier, "support");
        }

        /// <summary>
        /// Returns 0 when the software name is XCel.UnText, the model is free, the capacity is not
        /// positive or the document cannot be loaded; returns -1 for an unknown model or for any
        /// exception while parsing.
        /// </summary>
        private static double ComputePricingModel(object dataModel, object swName, object array, object tier, string priceAttr)
        {
            double val = 0;
            
            try
            {
                string StrDataModel = XCel.Resolve<string>(dataModel);
                string StrSwName = XCel.Resolve<string>(swName);
                string StrArray = XCel.Resolve<string>(array);
                double tierCapacity = XCel.Resolve<double>(tier);
                
                //Check if software is valid
                if(StrSwName != XCel.UnText){
                    // The model is looked up by software id here, whereas SwModel matches by
                    // technology.
                    string xpath = string.Format("(//software[@id='{0}'][array='{1}'])[1]/@model", StrSwName, StrArray);
                    string model = Xml.QueryDefault(dataModel, xpath, null);
                    LorviVio.Xml.CachedDocument docXml = Xml.GetDocument(StrDataModel);
                    
                    //if model = free, return 0
                    if(model != "free" && tierCapacity > 0)
                    {
                        if (docXml != null)
                        {
                            LorviVio.Xml.NameMngXmlDocument doc = docXml.Document; 
                            
                            xpath = string.Format("//software[@id='{0}'][array='{1}']/price", StrSwName, StrArray);
                            XmlNodeList prices = doc.SelectNodes(xpath);

                            // Price elements are taken in document order, and these loops assume
                            // ascending tiers: the last price whose tier does not exceed the
                            // capacity wins, and if even the first tier is higher the cost stays
                            // 0. With tiers 0, 10 and 50 priced 100, 150 and 300, a capacity of 20
                            // costs 150.
                            if (model == "flat")
                            {
                                foreach (XmlNode price in prices)
                                {
                                    double priceTier = Double.Parse(price.Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                    if (priceTier > tierCapacity)
                                        break;
                                    val = string.IsNullOrEmpty(priceAttr) ?
                                        Double.Parse(price.FirstChild.Value, NumberFormatInfo.InvariantInfo) :
                                        Double.Parse(price.Attributes[priceAttr].Value, NumberFormatInfo.InvariantInfo);
                                }
                            }
                            else if (model == "unit")
                            {
                                foreach (XmlNode price in prices)
                                {
                                    double priceTier = Double.Parse(price.Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                    if (priceTier > tierCapacity)
                                        break;
                                    // The selected rate is charged per unit, so a rate of 5 at
                                    // tier 10 with a capacity of 20 gives 100.
                                    val = (string.IsNullOrEmpty(priceAttr) ?
                                        Double.Parse(price.FirstChild.Value, NumberFormatInfo.InvariantInfo) :
                                        Double.Parse(price.Attributes[priceAttr].Value, NumberFormatInfo.InvariantInfo))
                                        * tierCapacity;
                                }
                            }
                            else if (model == "flatExpanded")
                            {
                                // Scans from the highest tier down and stops at the first one not
                                // above the capacity. Only the top tier multiplies, by the number
                                // of whole top-tier blocks: with tiers 0, 10 and 50 priced 100,
                                // 150 and 300, a capacity of 120 gives 300 × 2 = 600, while a
                                // capacity of 20 falls to tier 10 and costs 150.
                                for (int i = prices.Count - 1; i >= 0; i--)
                                {
                                    XmlNode price = prices[i];
                                    double priceTier = Double.Parse(price.Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                    if (priceTier <= tierCapacity)
                                    {
                                        val = (string.IsNullOrEmpty(priceAttr) ?
                                            Double.Parse(price.FirstChild.Value, NumberFormatInfo.InvariantInfo) :
                                            Double.Parse(price.Attributes[priceAttr].Value, NumberFormatInfo.InvariantInfo))
                                            * ((i == prices.Count - 1 && priceTier > 0) ? Math.Truncate(tierCapacity / priceTier) : 1);
                                        break;
                                    }
                                }
                            }
                            else if (model == "unitIncremental")
                            {
                                // Splits the capacity into the amount falling in each tier band,
                                // working down from the top; an empty price list makes the
                                // indexing below throw, which gives -1.
                                double[] amountsAddedPerTier = new double[prices.Count];
                                double lastTierCapacity = Double.Parse(prices[prices.Count - 1].Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                // The top band takes everything above the last tier boundary.
                                amountsAddedPerTier[prices.Count - 1] = (tierCapacity > lastTierCapacity) ? tierCapacity - lastTierCapacity : 0;

                                for (int i = prices.Count - 2; i >= 0; i--)
                                {
                                    double tier1 = Double.Parse(prices[i].Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                    double tier2 = Double.Parse(prices[i + 1].Attributes["tier"].Value, NumberFormatInfo.InvariantInfo);
                                    // Each lower band is capped by its width. With tiers 0, 10 and
                                    // 50 and a capacity of 60, the bands get 10, 40 and 10; with
                                    // rates 5, 4 and 3, the loop below sums 50 + 160 + 30 = 240.
                                    amountsAddedPerTier[i] = (tierCapacity > tier1) ? Math.Min(tierCapacity - tier1 - amountsAddedPerTier[i + 1], tier2 - tier1) : 0;
                                }

                                for (int i = 0; i < prices.Count; i++)
                                {
                                    XmlNode price = prices[i];
                                    double priceThisTier = (string.IsNullOrEmpty(priceAttr) ?
                                                            Double.Parse(price.FirstChild.Value, NumberFormatInfo.InvariantInfo) :
                                                            Double.Parse(price.Attributes[priceAttr].Value, NumberFormatInfo.InvariantInfo));
                                    val += priceThisTier * amountsAddedPerTier[i];
                                }
                            }
                            else
                            {
                                // An unrecognised model name is signalled with -1 rather than 0.
                                val = -1;
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                val = -1;
            }
            return val;

        }
    }
}
