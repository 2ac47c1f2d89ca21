/*
 * Holds a join configuration as a string together with two Revit XYZ direction vectors, one for Y
 * and one for X.
 */
namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{ 
    public class JoinConfigurationBase
    {
        private Autodesk.Revit.DB.XYZ _yDirection;
        public Autodesk.Revit.DB.XYZ YDirection
        {
            get
            {
                return _yDirection;
            }
            set 
            {
                _yDirection = value;
            }
        }

        private Autodesk.Revit.DB.XYZ _xDirection;
        public Autodesk.Revit.DB.XYZ XDirection
        {
            get
            {
                return _xDirection;
            }
            set
            {
                _xDirection = value;
            }
        }

        private string _configurationString;
        public string ConfigurationString
        {
            get 
            {
                return _configurationString;
            }
            set 
            {
                _configurationString = value;
            }
        }    

        /// <summary>
        /// Stores the three values as given, with no null, unit-length or perpendicularity check;
        /// the public setters can replace any of them later, so the constructor values are not
        /// guaranteed to stay fixed.
        /// </summary>
        public JoinConfigurationBase(string configurationString, 
            Autodesk.Revit.DB.XYZ yDirection, 
            Autodesk.Revit.DB.XYZ xDirection) 
        {
            _yDirection = yDirection;
            _xDirection = xDirection;
            _configurationString = configurationString;
        }
    }
}
