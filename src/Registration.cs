/*
 * Keeps registration state in two registry keys, one under HKEY_LOCAL_MACHINE and one under
 * HKEY_CURRENT_USER, each holding MID, RGT, KID and TID values. CID builds a customer ID from the
 * first processor's ID. Check_Registry, which needs CustomerID set first, rebuilds a missing key
 * from the other key or from defaults, refreshes MID, and forces unknown RGT values to Expired in
 * both keys. RegistrationValidation then reports registered only when both keys agree on
 * TechnoRegister, and CheckRegistration tests an activation code against a base-27 form of the
 * customer ID.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Management;

namespace PEN_Drive
{
    /// <summary>
    /// RGT is stored as these member names turned into text by ToString, so renaming a member
    /// changes what the registry must hold and what Check_Registry accepts as valid.
    /// </summary>
    enum Regi_Type
    {
        Expired,
        TechnoRegister,        
        Unregistered
    }

    static class Registration
    {        
        /// <summary>
        /// Set once at startup from RegistrationValidation and false until then.
        /// </summary>
        internal static Boolean IsRegistered = false;        
        internal static String CustomerID = "";
        internal static bool IsBusy = false;
        internal static bool IsExiting = false;
        /// <summary>
        /// Opens both keys read-only and returns true only when each key's RGT equals
        /// "TechnoRegister"; a missing RGT value reads as an empty string and counts as not
        /// registered. It expects Check_Registry to have run first, so that both keys exist.
        /// </summary>
        internal static bool RegistrationValidation()
        {
            RegistryKey RegLM = Registry.LocalMachine;
            RegistryKey RegCU = Registry.CurrentUser;
            RegistryKey TCK1 = RegLM.OpenSubKey("Software\\Microsoft\\PDRecovery2.2");
            RegistryKey TCK2 = RegCU.OpenSubKey("Software\\PDRecovery2.2");          

            if ( (TCK1.GetValue("RGT", "").ToString() == Regi_Type.TechnoRegister.ToString()) &&
                ( TCK2.GetValue("RGT", "").ToString() == Regi_Type.TechnoRegister.ToString() ))
                return true;
            else 
                return false;            
        }

        /// <summary>
        /// Interleaves the processor ID with the hex digits of pkey: two processor-ID characters,
        /// then one hex digit, once per digit, and the rest of the processor ID is appended. For
        /// example, with hex text "12" and processor ID "AABBCCDD", the loop gives "AA1BB2" and the
        /// tail adds "CCDD".
        /// </summary>
        internal static String CID()
        {
            String info = "";
            String pinfo = "";
            String cid = "";
            UInt32 pkey = 12345678;

            // Format "x" gives lowercase hex with no leading zeros; Main later upper-cases the
            // whole result.
            pinfo = pkey.ToString("x");
            char[] ip = pinfo.ToCharArray();

            ManagementObjectSearcher searcher;
            try
            {
                searcher = new ManagementObjectSearcher("Select * From Win32_Processor");

                int index = 0;
                // Only the first non-null processor object that WMI returns is used; any further
                // processors are ignored.
                foreach (ManagementObject mobj in searcher.Get())
                {
                    if (mobj != null)
                    {
                        info = mobj["ProcessorID"].ToString();
                        break;
                    }
                }

                // pkey is reused here as the index into ip, so the loop runs once per hex digit.
                // The processor ID needs at least two characters per digit, or Substring throws
                // ArgumentOutOfRangeException.
                for (pkey = 0; pkey < ip.Length; )
                {
                    cid += info.Substring(index, 2) + ip[pkey++];
                    index += 2;
                }
                cid += info.Substring(index);
            }
            finally
            {
                searcher = null;
                ip = null;
                info = null;
                pinfo = null;
            }
            return cid;
        }

        /// <summary>
        /// Reads the first 16 characters of CustomerID as a hex 64-bit number and writes it in base
        /// 27, least significant digit first, with one ReturnARemainder character per digit. For
        /// example, 55 = 2×27 + 1 becomes "12", not "21". Convert throws when CustomerID is shorter
        /// than 16 characters or holds non-hex characters.
        /// </summary>
        internal static Boolean CheckRegistration( String ActCode, String CustomerID)
        {
            StringBuilder RetCode = new StringBuilder();
            ulong num = Convert.ToUInt64(CustomerID.Substring(0, 16), 16);
            while (num != 0)
            {
                RetCode.Append(ReturnARemainder((uint)num % 27));
                num /= (uint)27;
            }
            
            // The comparison is exact and case-sensitive, so a lowercase activation code never
            // matches the letter digits.
            if (RetCode.ToString() == ActCode)
            {
                RetCode = null;
                return true;
            }
            else
            {
                RetCode = null;
                return false;
            }
        }

        /// <summary>
        /// Maps each value from 0 to 35 to one character, digits first and then capital letters,
        /// and returns a space for anything else; CheckRegistration only passes remainders from 0
        /// to 26.
        /// </summary>
        internal static char ReturnARemainder(uint n)
        {
            char cResult = ' ';
            switch (n)
            {
                case 0:
                    cResult = '0';
                    break;
                case 1:
                    cResult = '1';
                    break;
                case 2:
                    cResult = '2';
                    break;
                case 3:
                    cResult = '3';
                    break;
                case 4:
                    cResult = '4';
                    break;
                case 5:
                    cResult = '5';
                    break;
                case 6:
                    cResult = '6';
                    break;
                case 7:
                    cResult = '7';
                    break;
                case 8:
                    cResult = '8';
                    break;
                case 9:
                    cResult = '9';
                    break;
                case 10:
                    cResult = 'A';
                    break;
                case 11:
                    cResult = 'B';
                    break;
                case 12:
                    cResult = 'C';
                    break;
                case 13:
                    cResult = 'D';
                    break;
                case 14:
                    cResult = 'E';
                    break;
                case 15:
                    cResult = 'F';
                    break;
                case 16:
                    cResult = 'G';
                    break;
                case 17:
                    cResult = 'H';
                    break;
                case 18:
                    cResult = 'I';
                    break;
                case 19:
                    cResult = 'J';
                    break;
                case 20:
                    cResult = 'K';
                    break;
                case 21:
                    cResult = 'L';
                    break;
                case 22:
                    cResult = 'M';
                    break;
                case 23:
                    cResult = 'N';
                    break;
                case 24:
                    cResult = '0';
                    break;
                case 25:
                    cResult = 'P';
                    break;
                case 26:
                    cResult = 'Q';
                    break;
                case 27:
                    cResult = 'R';
                    break;
                case 28:
                    cResult = 'S';
                    break;
                case 29:
                    cResult = 'T';
                    break;
                case 30:
                    cResult = 'U';
                    break;
                case 31:
                    cResult = 'V';
                    break;
                case 32:
                    cResult = 'W';
                    break;
                case 33:
                    cResult = 'X';
                    break;
                case 34:
                    cResult = 'Y';
                    break;
                case 35:
                    cResult = 'Z';
                    break;
            }
            return cResult;
        }

        /// <summary>
        /// Opens both keys for writing and reconciles them. If both are missing, each is created
        /// with MID from CustomerID, RGT "Unregistered", KID "NULL" and TID "15". If only one is
        /// missing, it is rebuilt from the other. If both exist, MID is refreshed and an unknown
        /// RGT resets both keys. Opening or creating the HKEY_LOCAL_MACHINE key can throw when the
        /// process lacks write access there.
        /// </summary>
        internal static void Check_Registry()
        {
            RegistryKey RegLM = Registry.LocalMachine;
            RegistryKey RegCU = Registry.CurrentUser;
            RegistryKey TCK1 = RegLM.OpenSubKey("Software\\Microsoft\\PDRecovery2.2", true);
            RegistryKey TCK2 = RegCU.OpenSubKey("Software\\PDRecovery2.2", true);
            RegistryKey pRecoveryKey;
            
            if ( (TCK1 == null) && (TCK2 == null))
            {
                pRecoveryKey = RegLM.CreateSubKey("Software\\Microsoft\\PDRecovery2.2");
                pRecoveryKey.SetValue("MID", CustomerID);                        
                pRecoveryKey.SetValue("RGT", Regi_Type.Unregistered.ToString());                                
                pRecoveryKey.SetValue("KID", "NULL");                              
                // TID is written as a string here but as an integer in the reset branches, so code
                // that reads TID must accept either registry value type.
                pRecoveryKey.SetValue("TID", "15");
                pRecoveryKey.Close();

               pRecoveryKey = RegCU.CreateSubKey("Software\\PDRecovery2.2");
               pRecoveryKey.SetValue("MID", CustomerID);
               pRecoveryKey.SetValue("RGT", Regi_Type.Unregistered.ToString());
               pRecoveryKey.SetValue("KID", "NULL");
               pRecoveryKey.SetValue("TID", "15");
               pRecoveryKey.Close();
               
            }
            else if (TCK1 == null)
            {
                pRecoveryKey = RegLM.CreateSubKey("Software\\Microsoft\\PDRecovery2.2");
                pRecoveryKey.SetValue("MID", CustomerID);                        
                // Copies the surviving key's RGT, KID and TID, so a rebuilt key keeps the same
                // registration state; MID always comes from the current CustomerID.
                pRecoveryKey.SetValue("RGT", TCK2.GetValue("RGT", "").ToString());                                
                pRecoveryKey.SetValue("KID", TCK2.GetValue("KID", "").ToString());                              
                pRecoveryKey.SetValue("TID", TCK2.GetValue("TID", "").ToString());
                pRecoveryKey.Close();
                
            }
            else if (TCK2 == null)
            {
                pRecoveryKey = RegCU.CreateSubKey("Software\\PDRecovery2.2");
                pRecoveryKey.SetValue("MID", CustomerID);                        
                pRecoveryKey.SetValue("RGT", TCK1.GetValue("RGT", "").ToString());                                
                pRecoveryKey.SetValue("KID", TCK1.GetValue("KID", "").ToString());                              
                pRecoveryKey.SetValue("TID", TCK1.GetValue("TID", "").ToString());
                pRecoveryKey.Close();
               
            }
            else
            {
                
                // Both keys exist in this branch. Each key is checked in turn, and a bad RGT in
                // either one resets both, which keeps the two in step.
                if (TCK1 != null)
                {
                    if (CustomerID != TCK1.GetValue("MID", "").ToString())
                    {
                        TCK1.SetValue("MID", CustomerID);
                    }
                    // Any RGT text outside the three Regi_Type names, including an empty or
                    // missing value, counts as invalid and sets both keys to Expired, with TID 0
                    // and KID "Null".
                    if (TCK1.GetValue("RGT", "").ToString() != Regi_Type.Expired.ToString() &&    
                       TCK1.GetValue("RGT", "").ToString() != Regi_Type.TechnoRegister.ToString() &&
                        TCK1.GetValue("RGT", "").ToString() != Regi_Type.Unregistered.ToString() 
                        )
                    {
                        TCK1.SetValue("RGT", Regi_Type.Expired.ToString());
                        TCK1.SetValue("TID", 0);
                        TCK1.SetValue("KID", "Null");

                        TCK2.SetValue("RGT", Regi_Type.Expired.ToString());
                        TCK2.SetValue("TID", 0);
                        TCK2.SetValue("KID", "Null");
                    }
                    // Flush writes the pending changes to the registry now rather than when the
                    // keys are closed.
                    TCK1.Flush();
                    TCK2.Flush();
                }
                if (TCK2 != null)
                {
                    if (CustomerID != TCK2.GetValue("MID", "").ToString())
                    {
                        TCK2.SetValue("MID", CustomerID);
                    }
                    if (TCK2.GetValue("RGT", "").ToString() != Regi_Type.Expired.ToString() &&    
                       TCK2.GetValue("RGT", "").ToString() != Regi_Type.TechnoRegister.ToString() &&
                        TCK2.GetValue("RGT", "").ToString() != Regi_Type.Unregistered.ToString() 
                        )
                    {
                        TCK2.SetValue("RGT", Regi_Type.Expired.ToString());
                        TCK2.SetValue("TID", 0);
                        TCK2.SetValue("KID", "Null");

                        TCK1.SetValue("RGT", Regi_Type.Expired.ToString());
                        TCK1.SetValue("TID", 0);
                        TCK1.SetValue("KID", "Null");
                    }
                    TCK1.Flush();
                    TCK2.Flush();
                }
            }
        }
    }
}
