/*
 * Builds HTML help pages for tooltip keys, either from a JSON list fetched from a fixed web
 * endpoint or from a previously synced HelpItemsList. Keys are matched case-insensitively. An
 * empty key or a missing item gives a welcome page showing a given image, wrapped between shared
 * top and bottom HTML fragments. GetHelpOnlineContent fetches the whole list for caching.
 * ChangeToOfflineImages downloads the images a page refers to into a folder and points the page at
 * those local copies, so a cached list can be shown without a connection.
 */
using BelveTra.CommonControls.HelperClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BelveTra.CommonControls.UI.ToolTipModlessWindow
{
    public class HelpItem
    {
        public string ProductName { get; set; }
        public string Key { get; set; }
        public string AreaName { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Cached set of help items. LastSyncDate stays null until a fetch succeeds, and IsOfflineMode
    /// tells the view model to read this list instead of the web.
    /// </summary>
    public class HelpItemsList
    {
        public DateTime? LastSyncDate { get; set; }
        public bool IsOfflineMode { get; set; }
        public List<HelpItem> Items { get; set; }
    }
    public class HelpProvider
    {
        private string _url = "https://api.helpdocs.example/public/vendors/vendor/content/tooltips";

        /// <summary>
        /// Downloads the full list on every call, then compares upper-cased keys, so "save" finds
        /// an item keyed "SAVE". An empty key or no match gives the default page. Any exception,
        /// such as a failed download or an item with a null Key, leaves the result as an empty
        /// string.
        /// </summary>
        public string GetHelpOnlinePageSource(string key, string imagePath)
        {

            var result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(key)) return GetDefaultPageContent(imagePath);
                var helpItems = JsonDeserializer<List<HelpItem>>.DeserializeJsonFromUrl(_url);
                var itemFromHelp = helpItems.FirstOrDefault(x => x.Key.ToUpper() == key.ToUpper());
                result = itemFromHelp?.Content ?? GetDefaultPageContent(imagePath);
            }
            catch (Exception)
            {
            }

            return result;
        }
        /// <summary>
        /// Same lookup as the online version, but over itemsList.Items. A null Items list yields
        /// the default page.
        /// </summary>
        public string GetHelpOfflinePageSource(HelpItemsList itemsList, string key, string helpFilesPath, string imagePath)
        {
            var result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(key)) return GetDefaultPageContent(imagePath);
                var itemFromHelp = itemsList.Items?.FirstOrDefault(x => x.Key.ToUpper() == key.ToUpper());
                result = itemFromHelp?.Content ?? GetDefaultPageContent(imagePath);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// On failure the returned list has null Items and LastSyncDate, and IsOfflineMode is
        /// false. On success it is stamped with the current local time and flagged for offline use.
        /// </summary>
        public HelpItemsList GetHelpOnlineContent()
        {
            var itemsList = new HelpItemsList();

            try
            {
                itemsList.Items = JsonDeserializer<List<HelpItem>>.DeserializeJsonFromUrl(_url);
                itemsList.LastSyncDate = DateTime.Now;
                itemsList.IsOfflineMode = true;
            }
            catch (Exception)
            {
            }

            return itemsList;
        }

        /// <summary>
        /// Cached HTML fragments. The getters fill them on first use, and setting either one to
        /// null or empty makes the next call restore the built-in markup.
        /// </summary>
        public static string PageTop { get; set; }
        public static string PageBottom { get; set; }

        public static string GetPageTop()
        {
            if (string.IsNullOrEmpty(PageTop))
            {
                PageTop = @"<html>
<head>
<style>
body {
font-family:""Segoe UI""/, Arial, sans-serif;
}
</style>
</ head>
<body>
";
            }

            return PageTop;
        }

        public static string GetPageBottom()
        {
            if (string.IsNullOrEmpty(PageBottom))
            {
                PageBottom = @"
</body>
</html>";
            }

            return PageBottom;
        }

        public string ChangeToOfflineImages(string fullPageContent, string folderPath)
        {
            var srcOpen = "src=\"";
            var srcClose = "\" ";
            var replaced = fullPageContent;
            int startIndex = 0;

            while (true)
            {
                int srcStart = fullPageContent.IndexOf(srcOpen, startIndex);
                if (srcStart < 0)
                    break;

                startIndex = srcStart + srcClose.Length;

                int srcEnd = fullPageContent.IndexOf(srcClose, startIndex);
                if (srcEnd < 0)
                    break;

                startIndex = srcEnd + srcClose.Length;

                int length = (srcEnd - srcStart + srcClose.Length);

                var textToBeReplaced = fullPageContent.Substring(srcStart, length);

                // 5 is the length of src=", so link is the text between the opening quote and the
                // next quote.
                var srcOpenLength = 5;

                var linkLength = textToBeReplaced.Substring(srcOpenLength).IndexOf('"');

                var link = textToBeReplaced.Substring(srcOpenLength, linkLength);

                // A relative or malformed src cannot be downloaded and stays in the page as it is.
                if (!Uri.TryCreate(link, UriKind.Absolute, out var uri))
                    continue;
                var fileName = Path.GetFileName(uri.LocalPath);

                var fullPath = Path.Combine(folderPath, fileName);

                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(new Uri(link), fullPath);
                    }
                }
                catch
                {
                    // A failed download clears the path, so the original URL stays in the page.
                    fullPath = string.Empty;
                }

                if (!string.IsNullOrEmpty(fullPath))
                {
                    replaced = replaced.Replace(link, fullPath);
                }
            }

            return replaced;
        }

        /// <summary>
        /// imagePath goes into the src attribute exactly as given, and the paragraph is wrapped in
        /// the page top and bottom.
        /// </summary>
        public static string GetDefaultPageContent(string imagePath)
        {
            var defaultContent = "<p><strong>Welcome to Sample Tools Helper!</strong><br /><br />Here you will find information about each function so that you can get the most out of the software. Go ahead and have a look &ndash; we&rsquo;re here to help!</p><p><img src=\"" + imagePath + "\" /></p>";

            return GetPageTop() + defaultContent + GetPageBottom();
        }
    }
}
