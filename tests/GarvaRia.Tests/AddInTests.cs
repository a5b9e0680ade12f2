using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using View = Autodesk.Revit.DB.View;

// The windows are modal, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaRia.Tests
{
    public class AddInTests
    {
        readonly Document doc = new Document();
        readonly ViewSheet sheet;
        readonly ViewSchedule schedule;
        readonly Viewport viewport;
        readonly ScheduleSheetInstance placed;
        readonly Element note, image;
        readonly StringWriter output = new StringWriter();

        public AddInTests()
        {
            sheet = doc.Add(new ViewSheet { Name = "A101" });
            doc.ActiveView = sheet;
            var plan = doc.Add(new View { Name = "Level 1" });
            schedule = doc.Add(new ViewSchedule { Name = "Doors" });
            viewport = doc.Add(new Viewport { ViewId = plan.Id, OwnerViewId = sheet.Id, Position = new XYZ(0.5, 0.5, 0) });
            viewport.LookupParameter("Detail Number").Set("1");
            placed = doc.Add(new ScheduleSheetInstance { ScheduleId = schedule.Id, OwnerViewId = sheet.Id, Position = new XYZ(2, 2, 0) });
            note = doc.Add(new Element { Category = new Category(BuiltInCategory.OST_TextNotes), OwnerViewId = sheet.Id, Position = new XYZ(0, 1, 0) });
            image = doc.Add(new Element { Category = new Category(BuiltInCategory.OST_RasterImages), OwnerViewId = sheet.Id, Position = new XYZ(3, 0, 0) });
        }

        /// <summary>
        /// XYZ does not override Equals, so points are compared as (X, Y) tuples, which compare by
        /// value; Z is left out.
        /// </summary>
        static (double, double) XY(XYZ p) => (p.X, p.Y);

        Result Duplicate(string picks, params Element[] selected)
        {
            var uidoc = new UIDocument(doc);
            uidoc.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            Console.SetIn(new StringReader(picks));
            // Output is swapped before Execute so that failure messages shown through TaskDialog
            // land in output for the Contains checks.
            Console.SetOut(output);
            string message = "";
            var data = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = uidoc } };
            return new CommandDuplicateOnSheet().Execute(data, ref message, new ElementSet());
        }

        // Runs the action; a window it opens is read (its title, then its controls' texts) and closed.
        static string WindowText(Action action)
        {
            string text = null;
            // The Windows Forms timer ticks on the message loop, and a modal window runs its own
            // loop, so the tick fires while action is still blocked in ShowDialog.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // OpenForms is copied first because closing a form removes it from that
                    // collection during the loop; when several forms are open, text holds the last
                    // one read.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        text = string.Join("|", new[] { form.Text }.Concat(form.Controls.Cast<Control>().Select(c => c.Text)));
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            // Stays null when no window opened while action ran, which the Check test relies on.
            return text;
        }

        [Theory]
        [InlineData("GLOBAL,off\n")]
        [InlineData("GLOBAL,active\nHWID,Note,Tier,Blocked\n{0},x,Pro,true\n")]
        public async Task StartupRefusedByTheLicenceListBuildsNoRibbon(string list)
        {
            // Binding port 0 lets the system choose a free port; the probe is stopped at once so
            // the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                Task serving = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    // The {0} in the second list becomes this machine's id, so that row marks this
                    // machine as blocked while the global switch is active; the first list turns
                    // the global switch off instead.
                    byte[] body = Encoding.UTF8.GetBytes(string.Format(list, App.GetMachineId()));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                // Set before OnStartup, so the startup sees the listener's address; the variable
                // stays set for the rest of the process.
                Environment.SetEnvironmentVariable("GARVARIA_DB_URL", url);
                var ui = new UIControlledApplication();

                Assert.Equal(Result.Succeeded, new App().OnStartup(ui));
                // Waits up to five seconds for the one request to be served, which proves the
                // startup fetched the list rather than skipping it.
                Assert.Same(serving, await Task.WhenAny(serving, Task.Delay(5000)));
                Assert.Empty(ui.Tabs);
                Assert.Empty(ui.Panels);
                Assert.Equal(AccessLevel.None, App.UserLevel);
            }
        }

        [Fact]
        public void DuplicateOnSheetCopiesTheSelectionByTheOffsetBetweenThePicks()
        {
            var before = doc.Elements.ToList();

            // The picks (1, 1) then (2, 0.5) give an offset of (1, -0.5): the viewport at (0.5,
            // 0.5) goes to (1.5, 0), the schedule at (2, 2) to (3, 1.5), the note at (0, 1) to (1,
            // 0.5) and the image at (3, 0) to (4, -0.5).
            Assert.Equal(Result.Succeeded, Duplicate("1 1\n2 0.5\n", viewport, placed, note, image));

            // Elements do not override Equals, so Except keeps exactly the element objects that
            // were not there before.
            var added = doc.Elements.Except(before).ToList();
            var newViewport = added.OfType<Viewport>().Single();
            Assert.NotEqual(viewport.ViewId, newViewport.ViewId);
            Assert.Contains(newViewport.ViewId, added.OfType<View>().Select(v => v.Id));
            Assert.Equal((1.5, 0.0), XY(newViewport.GetBoxCenter()));
            Assert.Equal("1_Copy", newViewport.LookupParameter("Detail Number").AsString());
            var newPlaced = added.OfType<ScheduleSheetInstance>().Single();
            Assert.Matches("^Doors_Copy_.{4}$", doc.GetElement(newPlaced.ScheduleId).Name);
            Assert.Equal((3.0, 1.5), XY(newPlaced.Point));
            var copies = added.Where(e => e.Category != null).ToList();
            // The document keeps elements sorted by id, so the copies come in the order they were
            // made: note, then image.
            Assert.Equal(new[] { note.Category.Id, image.Category.Id }, copies.Select(e => e.Category.Id));
            Assert.Equal(new[] { (1.0, 0.5), (4.0, -0.5) }, copies.Select(e => XY(e.Position)));
            // The originals keep their positions, detail number and schedule name, so the command
            // changes only the copies.
            Assert.Equal((0.5, 0.5), XY(viewport.GetBoxCenter()));
            Assert.Equal("1", viewport.LookupParameter("Detail Number").AsString());
            Assert.Equal("Doors", schedule.Name);
            Assert.Equal(new[] { (0.0, 1.0), (3.0, 0.0) }, new[] { note, image }.Select(e => XY(e.Position)));
            Assert.Empty(doc.Elements.OfType<DetailCurve>());
        }

        [Fact]
        public void DuplicateOnSheetRefusesOtherViewsAndSelectionsAndCancels()
        {
            // Taken before the cancelled run, to show that a cancel leaves the element count
            // unchanged.
            int count = doc.Elements.Count();
            Assert.Equal(Result.Failed, Duplicate("1 1\n2 2\n", schedule));
            Assert.Contains("Please select Viewports", output.ToString());

            // The second pick line is blank, so the command sees a cancel after its first pick.
            Assert.Equal(Result.Cancelled, Duplicate("1 1\n\n", note));
            Assert.Equal(count, doc.Elements.Count());

            // With a schedule as the active view, even a valid selection is refused.
            doc.ActiveView = schedule;
            Assert.Equal(Result.Failed, Duplicate("1 1\n2 2\n", note));
            Assert.Contains("active Sheet View", output.ToString());
        }

        [Fact]
        public void LicenseStatusShowsTierPromotionAndMachineId()
        {
            string message = "";
            Result result = Result.Failed;

            // The data has no Application set, so the command runs with no document.
            string text = WindowText(() => result = new CommandLicense().Execute(new ExternalCommandData(), ref message, new ElementSet()));

            Assert.Equal(Result.Succeeded, result);
            Assert.Contains("Assigned Rights Tier: None", text);
            Assert.Contains("Beta Release Channels: Restricted", text);
            // Bars on both sides mean the machine id is the whole text of one control, with
            // another control after it.
            Assert.Contains("|" + App.GetMachineId() + "|", text);
        }

        [Fact]
        public void CheckAllowsTheSessionLevelAndShowsTheWindowOtherwise()
        {
            bool allowed = false;
            // Check(None) passes without opening any window, so WindowText gives null.
            Assert.Null(WindowText(() => allowed = LicenseGuard.Check(AccessLevel.None)));
            Assert.True(allowed);

            string text = WindowText(() => allowed = LicenseGuard.Check(AccessLevel.Pro));
            Assert.False(allowed);
            // The window's title comes first, then its controls' texts, since WindowText joins
            // them with bars in that order.
            Assert.StartsWith("Access Restricted|This feature requires a Pro license tier.", text);
            Assert.Contains(App.SupportEmail, text);

            // Tier1 is refused too, and it also opens the window.
            Assert.NotNull(WindowText(() => allowed = LicenseGuard.Check(AccessLevel.Tier1)));
            Assert.False(allowed);
        }
    }
}
