/*
 * Loads a table from a file through DataReaderData, converting it against the active Revit
 * document. The file path is either joined from a folder and name or given whole. Call Init before
 * reading dataTable or dataReader; it returns false on any exception.
 */
using Autodesk.Revit.UI;
using System;
using System.Data;
using System.IO;

namespace BelveTra.Revit.Extentions.Common.Controls.DataReader
{
    public class TableDataManager
    {
        public DataTable dataTable;
        public DataReaderData dataReader;
        protected UIApplication _uiApp;
        protected string _fullFileName;

        public TableDataManager (UIApplication uiApp, string libraryLocation, string fileName)
        {
            _uiApp = uiApp;
            // Path.Combine returns fileName alone when fileName is an absolute path.
            _fullFileName = Path.Combine(libraryLocation, fileName);
        }

        public TableDataManager(UIApplication uiApp, string fileNameFull)
        {
            _uiApp = uiApp;
            _fullFileName = fileNameFull;
        }

        public virtual bool Init ()
        {
            try
            {
                dataReader = new DataReaderData(_fullFileName);
                // Runs after dataReader is assigned, so if conversion fails, dataReader stays set
                // while dataTable keeps its old value.
                dataTable = dataReader.ToDataTable(_uiApp.ActiveUIDocument.Document);
                return true;
            }

            catch (Exception)
            {                
            }

            return false;
        }

        public string GetFullFileName ()
        {
            return _fullFileName;
        }
    }
}
