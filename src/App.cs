/*
 * Runs once when Revit loads the add-in. It reads the machine's hardware UUID, looks it up in a
 * published CSV licence list, and builds the ribbon only if the lookup answers ACTIVE. The lookup
 * also sets the static UserLevel and IsTier1Promoted values that LicenseGuard and CommandLicense
 * read later, so they stay fixed for the session.
 */
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Windows.Media.Imaging;

namespace GarvaRia
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)] 
    public class App : IExternalApplication
    {
        public static AccessLevel UserLevel { get; private set; } = AccessLevel.None;
        public static bool IsTier1Promoted { get; private set; } = false;
        public static string SupportEmail = "support@plugin.example";
        private const string DbUrl = "https://docs.google.com/spreadsheets/d/e/YOUR_SPREADSHEET_ID/pub?output=csv";

        public Result OnStartup(UIControlledApplication application)
        {
            string hwid = GetMachineId();
            string status = GetLicenseStatus(hwid);

            // Anything but ACTIVE skips the ribbon, yet Succeeded is still returned, so Revit
            // loads the add-in without an error.
            if (status == "ACTIVE") { BuildUI(application); }
            return Result.Succeeded;
        }

        private string GetLicenseStatus(string hwid)
        {
            try {
                using (WebClient client = new WebClient()) {
                    client.Encoding = System.Text.Encoding.UTF8;
                    string content = client.DownloadString(Environment.GetEnvironmentVariable("GARVARIA_DB_URL") ?? DbUrl);
                    // Blank lines are dropped before splitting, so a trailing newline adds no
                    // empty row; cells are split on plain commas with no quote handling.
                    var rows = content.Split('\n').Where(line => !string.IsNullOrWhiteSpace(line)).Select(r => r.Split(',')).ToList();

                    if (rows.Count < 1) return "DISABLED";
                    // Row 0 is a global switch: unless its second cell reads "active" in any case,
                    // every machine is refused.
                    if (rows[0][1].Trim().ToLower() != "active") return "DISABLED";
                    if (rows[0].Length > 2) IsTier1Promoted = rows[0][2].Trim().ToLower() == "open";

                    // Rows 0 and 1 are skipped, so machine rows start at index 2 and are keyed by
                    // the first cell; a row "ABC,x,Pro,false" gives machine ABC the Pro level.
                    var entry = rows.Skip(2).FirstOrDefault(r => r[0].Trim() == hwid);
                    if (entry != null) {
                        string blocked = entry[3].Trim().ToLower();
                        if (blocked.Contains("true")) return "DISABLED";
                        string tier = entry[2].Trim().ToLower();
                        if (tier == "pro") { UserLevel = AccessLevel.Pro; return "ACTIVE"; }
                    }
                    // Unlisted machines, and listed ones whose tier is not pro, still get ACTIVE
                    // at the Free level.
                    UserLevel = AccessLevel.Free;
                    return "ACTIVE";
                }
            } catch { return "DISABLED"; }
        }

        private void BuildUI(UIControlledApplication app)
        {
            string tab = "GarvaRia";
            // Creating a tab that already exists throws, so the error is swallowed and the
            // existing tab is used.
            try { app.CreateRibbonTab(tab); } catch { }
            RibbonPanel panel = app.CreateRibbonPanel(tab, "Production Tools");

            AddPushButton(panel, "VeldaDexCopyViews", "Duplicate\nOn Sheet", "GarvaRia.CommandDuplicateOnSheet", "icon_duplicate.png", "icon_duplicate_2.png");

            RibbonPanel infoPanel = app.CreateRibbonPanel(tab, "Info");
            AddPushButton(infoPanel, "VeldaDexLicense", "License Status", "GarvaRia.CommandLicense", "license.png", "license_2.png");
        }

        private PushButtonData CreatePushButtonData(string name, string text, string className, string largeImage, string smallImage)
        {
            string asmLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string tabName = "GarvaRia";
            PushButtonData buttonData = new PushButtonData(name, text, asmLoc, className);
            // The pack URI uses the tab string as the assembly name, so the icons resolve only
            // while the assembly has that name and embeds them under Resources.
            buttonData.LargeImage = new BitmapImage(new Uri("pack://application:,,,/" + tabName + ";component/Resources/" + largeImage, UriKind.Absolute));
            buttonData.Image = new BitmapImage(new Uri("pack://application:,,,/" + tabName + ";component/Resources/" + smallImage, UriKind.Absolute));
            return buttonData;
        }

        private void AddPushButton(RibbonPanel panel, string name, string text, string className, string largeImage, string smallImage)
        {
            PushButtonData data = CreatePushButtonData(name, text, className, largeImage, smallImage);
            panel.AddItem(data);
        }
        
        public static string GetMachineId()
        {
            string id = "";
            try {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                // Only the first instance's UUID is taken; no instances leave an empty string, and
                // a WMI failure gives ID_ERR instead.
                foreach (ManagementObject mo in mc.GetInstances()) { id = mo.Properties["UUID"].Value.ToString(); break; }
            } catch { id = "ID_ERR"; }
            return id;
        }
        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
    }
}
