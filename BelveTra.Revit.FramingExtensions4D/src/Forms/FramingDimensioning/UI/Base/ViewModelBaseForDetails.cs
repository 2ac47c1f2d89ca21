/*
 * Base view model for detail dialogs. It lets a view close itself through the Close event and
 * resolves a stored display model with a fallback to a backup collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Model;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Interfaces;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

public abstract class ViewModelBaseForDetails : ObservableObject, IClosableViewModel
{
    public void CloseView(bool result)
    {
        // Without subscribers the close request has no effect.
        if (Close is not null)
        {
            Close(result);
        }
    }

    protected DisplayModel LoadDimensionDisplayModels(IGetRepositoryWithId<DisplayModel> repository, 
        IEnumerable<DisplayModel> backupCollection, DisplayModel model)
    {
        if (model is null)
            return null;

        // Looks up by Id first. If that fails, it matches by Name in the backup collection, then
        // takes the first backup item, and returns null when the collection is empty.
        var displayModel = repository
            .Get(model.Id);

        if (displayModel.HasValue)
            return displayModel.Value;

        return backupCollection.FirstOrDefault(d => d.Name == model.Name)
               ?? backupCollection.FirstOrDefault();
    }

    public event Action<bool> Close;
}
