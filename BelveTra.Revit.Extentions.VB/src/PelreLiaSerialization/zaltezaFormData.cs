using System.Windows.Forms;
using System.Drawing;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    /// <summary>
    /// Snapshot of a form's position, size, splitter and per-form settings; public fields and the
    /// empty constructor let XmlSerializer round-trip it.
    /// </summary>
    public class agaFormData
    {

        public int X;
        public int Y;
        public int Height;
        public int Width;
        public int SplitterDistance;

        // this is famous struct offered in "SerializableDictionary<TKey, TValue> "
        public SerializableDictionary<string, object> FormSpecificSettings;


        public agaFormData() { }

        public agaFormData(Form form)
        {
            // get current data of the FORM
            X = form.Location.X;
            Y = form.Location.Y;
            Height = form.Height;
            Width = form.Width;

            // get Splitter Distance if that Form have a splitter
            var c = GetSplitter(form);
            if (c != null)
                SplitterDistance = c.SplitterDistance;

            // update the dictionary (Struct) with the data for this form only
            var a = form as ISettingsProvider;
            if (a != null)
                FormSpecificSettings = a.Settings;
            
            
        }

        // find splitter control in the form, return first or null if not found
        private SplitContainer GetSplitter(Form form)
        {
            foreach (Control c in form.Controls)
            {
                if (c is SplitContainer)
                    return (SplitContainer)c;

            }
            return null;
        }

        // set data for form
        public void SetData(Form form)
        {
            // screen resolution check
            if (X < 0) X = 0;
            if (Y < 0) Y = 0;

            Rectangle screenResolution = Screen.PrimaryScreen.Bounds;
            int screenWidth = screenResolution.Width;
            int screenHeight = screenResolution.Height;

            // Example: screen width 1920, Width 800, X 1500 gives X = 1120. If Width exceeds the
            // screen, X becomes negative again because this runs after the zero clamp.
            if ((X + Width) > screenWidth)
                X = (screenWidth - Width);
            if ((Y + Height) > screenHeight)
                Y = (screenHeight - Height);


            // set data to the Form 
            form.Location = new Point(X, Y);
            form.Size = new Size(Width, Height);

            // set splitter distance if form contains a splitter
            var c = GetSplitter(form);
            // Zero means no splitter was saved, so it is skipped to keep the form's own default
            // distance.
            if (c != null && SplitterDistance > 0)
                c.SplitterDistance = SplitterDistance;

            // set seiralized data to that Form
            var a = form as ISettingsProvider;
            // This assigns even when FormSpecificSettings is null, so a form that saved no
            // settings receives null.
            if (a != null)
                a.Settings = FormSpecificSettings;
        }


    }
}
