/*
 * Loads a local file into a Windows Forms WebBrowser and returns its parsed HtmlDocument, or null
 * when the file is missing or anything fails. A file without an .htm or .html extension is first
 * copied through ApplicationData.CopyFile2IsolatedStorage under the name tmp.html. The path it
 * returns is then loaded instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Utilities.HtmlUtils
{
    public class HtmlReadUtils
    {
        #region Constants

        public const string FileExtention_HTML = ".html";
        public const string FileExtention_HTM = ".htm";

        #endregion

        public static HtmlDocument GetHtmlDocument(string fullFilePath)
        {
            try
            {
                if (InputOutputUtilities.FileExists(fullFilePath))
                {
                    string fileExtention = Path.GetExtension(fullFilePath);

                    // The extension is lowered before comparing, so .HTML and .Htm files load
                    // directly.
                    if ((fileExtention.ToLower() != FileExtention_HTM) & (fileExtention.ToLower() != FileExtention_HTML))
                    {
                        fullFilePath = ApplicationData.CopyFile2IsolatedStorage(fullFilePath, @"tmp.html");
                    }

                    // Checked again because the path may now be the returned copy rather than the
                    // original file.
                    if (InputOutputUtilities.FileExists(fullFilePath))
                    {
                        // The Uri constructor needs an absolute path here. A relative one throws,
                        // and the outer catch returns null.
                        WebBrowser wb = new WebBrowser() { Url = new Uri(fullFilePath) };
                        try
                        {
                            // Pumps the message loop until the browser has completed the navigation.
                            while (wb.ReadyState != WebBrowserReadyState.Complete)
                                Application.DoEvents();
                        }
                        catch
                        {
                        }

                        return wb.Document;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
    }
}
