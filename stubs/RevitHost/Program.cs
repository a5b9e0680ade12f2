/*
 * Stands in for Revit so the add-in can be started here: it loads the add-in that GarvaRia.addin
 * names, starts it, prints the ribbon it built, and with a command's class name as first argument
 * runs that command on a small sample sheet, the other arguments being the ids to select.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

static class Program
{
    static void Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Only the first AddIn entry of the manifest is loaded, unlike Revit, which loads each
        // entry.
        XElement addIn = XDocument.Load(Path.Combine(dir, "GarvaRia.addin")).Root.Element("AddIn");
        Assembly assembly = Assembly.LoadFrom(Path.Combine(dir, (string)addIn.Element("Assembly")));
        var app = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));
        var ui = new UIControlledApplication();
        Console.WriteLine("OnStartup: " + app.OnStartup(ui));
        if (!ui.Panels.Any()) Console.WriteLine("No ribbon was built: the licence check did not answer ACTIVE.");
        foreach (RibbonPanel panel in ui.Panels)
            foreach (PushButtonData button in panel.Items)
                Console.WriteLine($"{panel.Tab} / {panel.Name} / {button.Text.Replace('\n', ' ')} -> {button.ClassName}");

        if (args.Length > 0)
        {
            Document doc = SampleDocument();
            var uidoc = new UIDocument(doc);
            uidoc.Selection.SetElementIds(args.Skip(1).Select(a => new ElementId(long.Parse(a))).ToList());
            ListSheet(doc);
            var command = (IExternalCommand)assembly.CreateInstance(args[0]);
            string message = "";
            var data = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = uidoc } };
            Console.WriteLine($"Execute: {command.Execute(data, ref message, new ElementSet())} {message}");
            ListSheet(doc);
        }
        Console.WriteLine("OnShutdown: " + app.OnShutdown(ui));
    }

    static Document SampleDocument()
    {
        var doc = new Document();
        var sheet = doc.Add(new ViewSheet { Name = "A101 - Plans" });
        doc.ActiveView = sheet;
        var plan = doc.Add(new View { Name = "Level 1" });
        var schedule = doc.Add(new ViewSchedule { Name = "Door Schedule" });
        var viewport = doc.Add(new Viewport { ViewId = plan.Id, OwnerViewId = sheet.Id, Position = new XYZ(0.5, 0.5, 0) });
        viewport.LookupParameter("Detail Number").Set("1");
        doc.Add(new ScheduleSheetInstance { ScheduleId = schedule.Id, OwnerViewId = sheet.Id, Position = new XYZ(1.2, 0.8, 0) });
        doc.Add(new Element { Name = "General note", Category = new Category(BuiltInCategory.OST_TextNotes), OwnerViewId = sheet.Id, Position = new XYZ(0.3, 0.1, 0) });
        doc.Add(new Element { Name = "logo.png", Category = new Category(BuiltInCategory.OST_RasterImages), OwnerViewId = sheet.Id, Position = new XYZ(1.5, 0.1, 0) });
        return doc;
    }

    static void ListSheet(Document doc)
    {
        Console.WriteLine("Sheet " + doc.ActiveView.Name + ":");
        foreach (Element e in doc.Elements.Where(e => doc.ActiveView.Id.Equals(e.OwnerViewId)))
        {
            string kind = e.Category == null ? e.GetType().Name : ((BuiltInCategory)e.Category.Id.Value).ToString();
            string name = (e as Viewport)?.ViewId is ElementId v ? doc.GetElement(v).Name
                : (e as ScheduleSheetInstance)?.ScheduleId is ElementId s ? doc.GetElement(s).Name : e.Name;
            Console.WriteLine($"  {e.Id} {kind} \"{name}\" at {e.Position} {e.LookupParameter("Detail Number")?.AsString()}");
        }
    }
}
