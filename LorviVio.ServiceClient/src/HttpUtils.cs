/*
 * Downloads the body of a URL as one string with a single HTTP request through WebRequest, reading
 * the whole response stream with a StreamReader.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;

namespace LorviVio.ServiceClient
{
	[ComVisible(false)]
	public class HttpUtils
	{
		public static string GetUrl(string url)
		{
			// Stays empty and is returned as-is if the request, response or stream comes back
			// null.
			string content = "";
			HttpWebResponse response = null;
			try
			{
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
				if(request != null)
				{
					response =  (HttpWebResponse) request.GetResponse();
					if(response != null)
					{
						using(Stream stream = response.GetResponseStream())
						{
							if(stream != null)
							{
								using(StreamReader reader = new StreamReader(stream))
								{     
									content = reader.ReadToEnd();
								}
							}
						}                 	           
					}
				}
			}
			catch(Exception e)
			{
				// Any failure becomes a plain Exception whose text carries the URL and the
				// original message.
				throw new Exception("Error geting response for URL='" + url + "': " + e.Message);
			}
			finally
			{
				// Runs even when reading throws, so the response and its connection are released.
				if(response != null)
					response.Close();
			}

			return content;
		}
	}
}
