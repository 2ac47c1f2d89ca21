/*
 * Lists the possible validity states of a link, stored as integers zero through two.
 */
namespace Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

public enum LinkValidity
{
    Valid = 0,
    NotValid = 1,
    AlowedNotWalid = 2
}
