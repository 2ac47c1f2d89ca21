/*
 * Builds the manager that handles deleted vertical opening elements, choosing the implementation
 * by the opening's compile-time type, so callers hold only the shared interface.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate {
  public class DeletedVerticalOpeningElementsManagerFactory {
    public static IDeletedVerticalOpeningElementsManager Create(
      WallFramingManager frameManager, FrameOpening fOpening
    ) {
      return new DeletedVerticalOpeningElementsManager(
        frameManager: frameManager, fOpening: fOpening
      );
    }
    /// <summary>
    /// Joined openings get the joined-specific manager; overload resolution uses the argument's
    /// declared type, not its runtime type.
    /// </summary>
    public static IDeletedVerticalOpeningElementsManager Create(
      WallFramingManager frameManager, JoinedFrameOpening jOpening
    ) {
      return new DeletedVerticalJoinedOpeningElementsManager(
        frameManager: frameManager, jOpening: jOpening
      );
    }
  }
}
