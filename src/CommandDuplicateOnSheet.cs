/*
 * Copies the selected viewports, schedules, text notes and raster images on the active sheet by
 * the offset between two picked points. Viewports and schedules have their views duplicated and
 * placed as new sheet instances, while text and images are copied directly. A temporary cross
 * marks the base point between the two picks. The finally block removes it whether the command
 * succeeds, is cancelled or fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRia
{
    [Transaction(TransactionMode.Manual)]
    public class CommandDuplicateOnSheet : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = commandData.Application.ActiveUIDocument.Document;
            ViewSheet activeSheet = doc.ActiveView as ViewSheet;
            if (activeSheet == null) { TaskDialog.Show("Error", "This command can only be executed on an active Sheet View."); return Result.Failed; }

            var selectedIds = uidoc.Selection.GetElementIds();
            // All three lists come from the same selection; if none of them has items, the command
            // ends.
            var selectedViewports = selectedIds.Select(id => doc.GetElement(id)).OfType<Viewport>().ToList();
            var selectedSchedules = selectedIds.Select(id => doc.GetElement(id)).OfType<ScheduleSheetInstance>().ToList();
            var allSelectedElements = selectedIds.Select(id => doc.GetElement(id)).ToList();
            // Tolko teksty i izobrazheniya, BEZ ramok viewportov
            var nonViewportElements = allSelectedElements.Where(e => e.Category != null && 
                (e.Category.Id.Value == (long)BuiltInCategory.OST_TextNotes || 
                 e.Category.Id.Value == (long)BuiltInCategory.OST_RasterImages)).ToList();

            if (!selectedViewports.Any() && !selectedSchedules.Any() && !nonViewportElements.Any()) 
            { 
                TaskDialog.Show("Selection Error", "Please select Viewports, Schedules, Text Notes, or Images on the sheet."); 
                return Result.Failed; 
            }

            XYZ basePointOnSheet = null; 
            XYZ insertPointOnSheet = null; 
            List<ElementId> guideLineIds = new List<ElementId>();

            try {
                try { 
                basePointOnSheet = uidoc.Selection.PickPoint("Pick base point on sheet (Source location)");
                XYZ p1 = basePointOnSheet + new XYZ(-0.1, 0, 0); 
                XYZ p2 = basePointOnSheet + new XYZ(0.1, 0, 0);
                XYZ p3 = basePointOnSheet + new XYZ(0, -0.1, 0); 
                XYZ p4 = basePointOnSheet + new XYZ(0, 0.1, 0);
                // The guide has its own committed transaction so it shows while the second point
                // is picked, before the copy transaction starts.
                using (Transaction t = new Transaction(doc, "Draw Temp Guide")) {
                    t.Start();
                    var dc1 = doc.Create.NewDetailCurve(activeSheet, Line.CreateBound(p1, p2)); 
                    var dc2 = doc.Create.NewDetailCurve(activeSheet, Line.CreateBound(p3, p4));
                    guideLineIds.Add(dc1.Id); guideLineIds.Add(dc2.Id); t.Commit();
                }
                uidoc.RefreshActiveView();
                insertPointOnSheet = uidoc.Selection.PickPoint("Pick insertion point on sheet (Target destination)"); }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; }

                // A base at (1, 1, 0) and a target at (2, 0.5, 0) give (1, -0.5, 0), so a viewport
                // centred at (0.5, 0.5, 0) lands at (1.5, 0, 0).
                XYZ translation = insertPointOnSheet - basePointOnSheet;
                using (Transaction tCopy = new Transaction(doc, "Duplicate On Sheet Pro")) {
                    tCopy.Start();
                    foreach (var origVp in selectedViewports) {
                        View origView = doc.GetElement(origVp.ViewId) as View; if (origView == null) continue;
                        ElementId newViewId = origView.Duplicate(ViewDuplicateOption.WithDetailing);
                        XYZ newCenter = origVp.GetBoxCenter() + translation;
                        Viewport newViewport = Viewport.Create(doc, activeSheet.Id, newViewId, newCenter);
                        // The new number is the old one plus "_Copy"; a missing parameter value
                        // concatenates as empty, giving just "_Copy".
                        newViewport.LookupParameter("Detail Number")?.Set(origVp.LookupParameter("Detail Number")?.AsString() + "_Copy"); }

                    foreach (var origSchedInst in selectedSchedules) {
                        ViewSchedule origSchedView = doc.GetElement(origSchedInst.ScheduleId) as ViewSchedule; if (origSchedView == null) continue;
                        ElementId newSchedId = origSchedView.Duplicate(ViewDuplicateOption.Duplicate);
                        ViewSchedule newSched = doc.GetElement(newSchedId) as ViewSchedule;
                        // A four-character GUID slice makes a name clash unlikely; if renaming
                        // still throws, the schedule keeps the name Revit gave it.
                        if (newSched != null) { try { newSched.Name = origSchedView.Name + "_Copy_" + Guid.NewGuid().ToString().Substring(0,4); } catch {} }
                        XYZ newLoc = origSchedInst.Point + translation;
                        ScheduleSheetInstance.Create(doc, activeSheet.Id, newSchedId, newLoc); }

                    if (nonViewportElements.Any()) {
                        var idsToCopy = nonViewportElements.Select(e => e.Id).ToList();
                        ElementTransformUtils.CopyElements(doc, idsToCopy, translation); }
                    tCopy.Commit();
                }
            } catch (Exception ex) { message = ex.Message; return Result.Failed; }
            finally { CleanUpTemporaryLines(doc, guideLineIds); }
            return Result.Succeeded;
        }

        private void CleanUpTemporaryLines(Document doc, List<ElementId> ids) {
            if (ids != null && ids.Any() && doc != null && doc.IsValidObject) {
                using (Transaction tDel = new Transaction(doc, "Clear Temp Guide")) {
                    tDel.Start();
                    // Each guide id is looked up before deleting, so only elements still in the
                    // document are deleted.
                    foreach (var id in ids) { if (doc.GetElement(id) != null) doc.Delete(id); }
                    tDel.Commit(); } } }
    }
}
