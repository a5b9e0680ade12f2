/*
 * Stands in for Revit's API (Autodesk.Revit.UI) so the add-in runs without Revit: the host sets
 * the selection, points are typed at standard input, dialogs and the ribbon are kept as text.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        ICollection<ElementId> ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => ids;
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds; }

        // "x y" on a line; an empty line or the end of input cancels, as Esc does in Revit.
        public XYZ PickPoint(string statusPrompt)
        {
            Console.Write(statusPrompt + ": ");
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            double[] xy = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
            return new XYZ(xy[0], xy[1], 0);
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
        /// <summary>
        /// An empty body, unlike Revit, which redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Prints one line and returns nothing, unlike Revit, which shows a modal dialog and
        /// returns the button chosen.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"[{title}] {mainInstruction}");
    }

    public class UIControlledApplication
    {
        public List<string> Tabs { get; } = new List<string>();
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName)) throw new ArgumentException("The tab already exists: " + tabName);
            Tabs.Add(tabName);
        }

        /// <summary>
        /// Accepts a tab that was never created, unlike Revit, which throws for an unknown tab
        /// name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel { Tab = tabName, Name = panelName };
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        public string Tab { get; internal set; }
        public string Name { get; internal set; }
        public List<PushButtonData> Items { get; } = new List<PushButtonData>();
        public void AddItem(PushButtonData itemData) => Items.Add(itemData);
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name; Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
    }
}
