/*
 * Holds a list of SMConfig objects, each wrapped in DeserializedObjectFromFile, which callers read
 * or replace through the Configs property.
 */
using BelveTra.Repository.Common;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers
{
    public class SMConfigsController
    {
        string _path;
        List<DeserializedObjectFromFile<SMConfig>> _configs;

        public List<DeserializedObjectFromFile<SMConfig>> Configs {
            get { return _configs; }
            set { _configs = value; }
        }

        public SMConfigsController(string path)
        {
        }
    }
}
