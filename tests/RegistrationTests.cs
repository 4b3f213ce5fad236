/*
 * Tests the Registration class against the machine ID and the registry: the customer ID layout,
 * how Check_Registry seeds and reconciles a machine-wide and a per-user key, and refusal of a
 * wrong activation code. Parallel runs are disabled because these tests delete and rewrite the
 * same registry keys.
 */
using System.IO;
using Microsoft.Win32;
using PEN_Drive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RegistrationTests
{
    const string MachineKey = "Software\\Microsoft\\PDRecovery2.2", UserKey = "Software\\PDRecovery2.2";

    [Fact]
    public void CustomerIDInterleavesTheProcessorID()
    {
        // Only the first 16 machine-id characters feed the ID, uppercased to match CID's output.
        string p = File.ReadAllText("/etc/machine-id").Substring(0, 16).ToUpper();
        string expected = p.Substring(12);
        // Builds six two-character pairs from p, each followed by one character of "bc614e", then
        // the last four characters of p: p0p1 b p2p3 c … p10p11 e p12..p15, 22 characters in all.
        for (int i = 5; i >= 0; i--)
            expected = p.Substring(2 * i, 2) + "bc614e"[i] + expected;
        Assert.Equal(expected, Registration.CID());
    }

    [Fact]
    public void StartGateCreatesUnregisteredKeysAndExpiresTamperedOnes()
    {
        // Set first, because Check_Registry is expected to write this value as MID.
        Registration.CustomerID = Registration.CID().ToUpper();
        // Passing false lets the delete succeed when the key is already absent.
        Registry.LocalMachine.DeleteSubKeyTree(MachineKey, false);
        Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);

        Registration.Check_Registry();
        foreach (RegistryKey key in new[] { Registry.LocalMachine.OpenSubKey(MachineKey), Registry.CurrentUser.OpenSubKey(UserKey) })
        {
            Assert.Equal("Unregistered", key.GetValue("RGT"));
            Assert.Equal(Registration.CustomerID, key.GetValue("MID"));
        }
        Assert.False(Registration.RegistrationValidation());

        // Marking only the user copy Registered leaves the two keys disagreeing, which must expire
        // both.
        Registry.CurrentUser.CreateSubKey(UserKey).SetValue("RGT", "Registered");
        Registration.Check_Registry();
        Assert.Equal("Expired", Registry.LocalMachine.OpenSubKey(MachineKey).GetValue("RGT"));
        Assert.Equal("Expired", Registry.CurrentUser.OpenSubKey(UserKey).GetValue("RGT"));
        Assert.False(Registration.RegistrationValidation());
    }

    [Fact]
    public void WrongActivationCodeIsRefused()
    {
        Assert.False(Registration.CheckRegistration("WRONG", Registration.CID().ToUpper()));
    }
}
