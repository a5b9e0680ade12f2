/*
 * Shows the session's licence tier, whether the Tier1 promotion is on, and the hardware UUID in
 * LicenseGuard's read-only window. It only reads the values set at startup and changes nothing.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace GarvaRia
{
    [Transaction(TransactionMode.Manual)]
    public class CommandLicense : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            string id = App.GetMachineId();
            string betaStatus = App.IsTier1Promoted ? "OPEN (Promo Active)" : "Restricted";
            
            LicenseGuard.ShowIdWindow("License Configurations", 
                $"Assigned Rights Tier: {App.UserLevel}\nBeta Release Channels: {betaStatus}\nHardware UUID:", 
                id);
                
            return Result.Succeeded;
        }
    }
}
