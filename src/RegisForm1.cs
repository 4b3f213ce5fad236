/*
 * Shows the customer ID and accepts an activation code, which Registration.CheckRegistration must
 * confirm for that ID. A confirmed code is stored, with the registration type, under two registry
 * keys, and Registration.IsRegistered is set. The main window then runs as a modal dialog while
 * this form stays hidden, and this form closes once that window returns.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PEN_Drive
{
    public partial class RegisForm1 : Form
    {
        public RegisForm1()
        {
            InitializeComponent();
            txtCustomerID.Text = Registration.CustomerID;
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            String code = txtActivationCode.Text.Trim();
            if (code == "")
            {
                MessageBox.Show("Please enter the activation code.", Text);
                return;
            }
            if (!Registration.CheckRegistration(code, Registration.CustomerID))
            {
                MessageBox.Show("The activation code is wrong.", Text);
                return;
            }

            // Each key gets the same two values and is closed right after they are written.
            RegistryKey[] keys = { Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\PDRecovery2.2"), Registry.CurrentUser.CreateSubKey("Software\\PDRecovery2.2") };
            foreach (RegistryKey key in keys)
            {
                key.SetValue("RGT", Regi_Type.TechnoRegister.ToString());
                key.SetValue("KID", code);
                key.Close();
            }
            Registration.IsRegistered = true;

            Hide();
            new Mainform().ShowDialog();
            Close();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
