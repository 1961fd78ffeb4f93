/*
 * Opens the selector window modally for the active document. When elements are already selected, a
 * prompt given the selection count decides whether the window is limited to those ids. Declining
 * the prompt, or having no selection, opens the window unscoped. The command fails only when no
 * document is open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using QuickSelectPlus.UI;

namespace QuickSelectPlus.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class ShowSelectorCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument? uiDocument = commandData.Application.ActiveUIDocument;
        if (uiDocument is null)
        {
            return Result.Failed;
        }

        ICollection<ElementId> selectedIds = uiDocument.Selection.GetElementIds();
        if (selectedIds.Count > 0)
        {
            SelectionScopePrompt prompt = new(selectedIds.Count);
            // ShowDialog returns a nullable bool, and only an explicit true scopes the window;
            // closing the prompt any other way falls through to the unscoped window below.
            if (prompt.ShowDialog() == true)
            {
                SelectorWindow scopedWindow = new(uiDocument, selectedIds);
                scopedWindow.ShowDialog();
                return Result.Succeeded;
            }
        }

        SelectorWindow window = new(uiDocument, null);
        window.ShowDialog();
        return Result.Succeeded;
    }
}
