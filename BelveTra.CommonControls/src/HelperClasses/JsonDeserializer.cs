/*
 * Static Json.NET helpers that turn JSON text, a file or a URL's response into a T or a list of T.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace BelveTra.CommonControls.HelperClasses
{
	public class JsonDeserializer<T>
	{
		public static T DeserializeJsonFromUrl(string url)
		{
			using (WebClient wc = new WebClient())
			{
				var json = wc.DownloadData(url);
				// The downloaded bytes are always decoded as UTF-8, whatever charset the server
				// reports.
				string strJson = System.Text.Encoding.UTF8.GetString(json);
				// Only parse errors are caught here; download failures reach the caller.
				try
				{
					return JsonConvert.DeserializeObject<T>(strJson);
				}
				catch (Exception)
				{
					return default(T);
				}
			}
		}

		/// <summary>
		/// The file-based methods catch nothing, so both IO and parse errors propagate.
		/// </summary>
		public static List<T> DeserializeJsonFromPathList(string path)
		{
			return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path));
		}
		public static T DeserializeJsonFromPath(string path)
		{
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
		}
		
		public static T DeserializeJson(string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch
			{
				// Invalid JSON yields default(T), which is null for reference types.
				return default;
			}
		}
	}
}
