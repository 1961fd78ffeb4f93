/*
 * Revit external command that opens the About dialog modally and reports success once that dialog
 * has been closed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelreFen.UI;

namespace SelreFen.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class ShowAboutCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        AboutWindow.Show(commandData.Application);
        return Result.Succeeded;
    }
}
