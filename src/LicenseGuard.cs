/*
 * Decides whether the session's licence level allows a feature, and when it does not, shows a
 * modal window with the support contact and the machine ID. It only reads the static values App
 * set at startup.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Drawing;
using System.Windows.Forms;

namespace GarvaRia
{
    /// <summary>
    /// Check compares levels with &gt;=, so this numeric order is what lets higher levels use
    /// lower-level features.
    /// </summary>
    public enum AccessLevel
    {
        None = 0,
        Free = 1,
        Tier1 = 2,
        Pro = 3
    }

    public static class LicenseGuard
    {
        public static bool Check(AccessLevel required)
        {
            bool accessAllowed = false;

            // With UserLevel Free and the promotion on, a Tier1 check passes; with required Pro
            // and UserLevel Free, Check returns false and shows the window.
            if (required == AccessLevel.Tier1)
            {
                // Otkryt esli est platnyy status (Tier1/Pro) ILI aktivna promo-aktsiya
                if(App.IsTier1Promoted || App.UserLevel >= AccessLevel.Tier1) accessAllowed = true;
            }
            else
            {
                if(App.UserLevel >= required) accessAllowed = true;
            }

            if (!accessAllowed)
            {
                string machineId = App.GetMachineId();
                ShowIdWindow("Access Restricted", 
                    $"This feature requires a {required} license tier.\nContact: {App.SupportEmail} to upgrade your access.", 
                    machineId);
            }
            
            return accessAllowed;
        }

        public static void ShowIdWindow(string title, string instruction, string id)
        {
            Form form = new Form() 
            { 
                Text = title, 
                Size = new Size(420, 250), 
                StartPosition = FormStartPosition.CenterScreen, 
                FormBorderStyle = FormBorderStyle.FixedDialog, 
                TopMost = true 
            };
            
            Label label = new Label() { Left = 20, Top = 20, Width = 360, Height = 60, Text = instruction };
            // Read-only so the user can select and copy the ID for a support request without
            // editing it.
            TextBox textBox = new TextBox() { Left = 20, Top = 90, Width = 360, Text = id, ReadOnly = true };
            Button buttonOk = new Button() { Text = "Close", Left = 300, Top = 150, Width = 80, Height = 30 };
            
            buttonOk.Click += (sender, e) => { form.Close(); };
            
            form.Controls.Add(label);
            form.Controls.Add(textBox);
            form.Controls.Add(buttonOk);
            
            // The window is modal, so Check does not return until the user closes it.
            form.ShowDialog();
        }
    }
}
