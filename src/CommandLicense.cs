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
        public Result Execute(ExternalCommandData d, ref string m, Autodesk.Revit.DB.ElementSet e)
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
