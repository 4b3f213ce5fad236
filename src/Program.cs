/*
 * Startup derives the machine's customer ID, makes sure the registration registry values exist and
 * agree, then shows the registration form when unregistered and the main form otherwise.
 */
using System;
using System.Windows.Forms;

namespace PEN_Drive
{
    static class Program
    {

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // This must come before Check_Registry, which writes this ID into the MID values.
            Registration.CustomerID = Registration.CID().ToUpper();

            Registration.Check_Registry();
            
            Registration.IsRegistered = Registration.RegistrationValidation();
            
            if( !Registration.IsRegistered )
                Application.Run(new RegisForm1());
            else
                Application.Run(new Mainform());                        
        }
    }    
}
