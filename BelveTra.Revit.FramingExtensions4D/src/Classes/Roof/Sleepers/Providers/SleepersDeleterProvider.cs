/*
 * Builds a deleter for inserted sleepers. The deleter finds them through
 * AllInsertedSleepersBySelectionProvider wrapping an InsertedSleeperProvider, and gets localized
 * not-found and selection messages.
 */
using BelveTra.ElementExtentions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers
{
    public class SleepersDeleterProvider : IProvider<InsertedRaftersDeleter>
    {
        public SleepersDeleterProvider(DocumentContainer docH)
        {
            _docH = docH;
        }


        private DocumentContainer _docH;




        public InsertedRaftersDeleter Provide()
        {
            SleeperPersistanceSchemaProvider persistanceSchemaProvider = new SleeperPersistanceSchemaProvider();

            // A new deleter is built on each call, and one schema provider instance feeds both
            // providers. Count 0 makes InsertedSleeperProvider prompt only when the filtered
            // current selection is empty.
            InsertedRaftersDeleter d = new InsertedRaftersDeleter(_docH, Ac.Mui.Localization.GetString("messageNoInsertedSleepersFound"),
                    new AllInsertedSleepersBySelectionProvider(_docH, persistanceSchemaProvider, 
                    new InsertedSleeperProvider(_docH, persistanceSchemaProvider, 0, Ac.Mui.Localization.GetString("messageSelectInsertedSleeper", "Please select insterted Sleeper."))
                    )
                );
            return d;
        }
    }
}
