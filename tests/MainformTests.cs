/*
 * xUnit tests that build FAT images with mkfs.fat and mtools in a fresh temporary folder, point
 * PEN_DRIVE_E at the image, and expect drive E to show its contents. They drive Mainform through
 * listing, scanning, recovery, sorting and device messages. Each test gets its own folder and
 * shown form, which Dispose removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PEN_Drive;
using Xunit;

public class MainformTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// 5000 seeded random bytes, the same on every run, spanning several clusters.
    /// </summary>
    readonly byte[] data = new byte[5000];
    readonly TestForm form = new TestForm();

    // Lets a test hand the form a message as Windows would.
    class TestForm : Mainform
    {
        /// <summary>
        /// Builds a 16-byte volume notice with the given unit mask and passes it to the protected
        /// WndProc; the unmanaged block is freed after the call.
        /// </summary>
        public void Send(int msg, int wParam, int unitmask)
        {
            DEV_BROADCAST_VOLUME volume = new DEV_BROADCAST_VOLUME { dbcv_size = 16, dbcv_devicetype = 2, dbcv_unitmask = unitmask };
            IntPtr lParam = Marshal.AllocHGlobal(16);
            Marshal.StructureToPtr(volume, lParam, false);
            Message m = Message.Create(Handle, msg, (IntPtr)wParam, lParam);
            WndProc(ref m);
            Marshal.FreeHGlobal(lParam);
        }
    }

    public MainformTests()
    {
        Directory.CreateDirectory(dir);
        new Random(7).NextBytes(data);
        File.WriteAllBytes(Path.Combine(dir, "data.bin"), data);
        // MTOOLS_SKIP_CHECK makes mtools skip its file system sanity checks.
        Environment.SetEnvironmentVariable("MTOOLS_SKIP_CHECK", "1");
        Environment.SetEnvironmentVariable("PEN_DRIVE_E", Path.Combine(dir, "e.img"));
        // Showing the form creates its handle and runs Load, which fills the drive list.
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(dir, true);
    }

    void Image(string commands)
    {
        // Runs the commands in the test folder with their output discarded, and fails the test on
        // a nonzero exit code.
        Process p = Process.Start(new ProcessStartInfo("sh", "-c \"exec >/dev/null; " + commands + "\"") { WorkingDirectory = dir, UseShellExecute = false });
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    void Fat16()
    {
        // An 8192 KiB FAT16 image with one sector per cluster: DOCS holds NOTE.TXT and B.TXT, and
        // a long-named file in the root is copied in and then deleted.
        Image("mkfs.fat -C -F 16 -s 1 e.img 8192 && mmd -i e.img ::DOCS && mcopy -i e.img data.bin ::DOCS/NOTE.TXT && mcopy -i e.img data.bin ::DOCS/B.TXT" +
              " && mcopy -i e.img data.bin '::A long file name.bin' && mdel -i e.img '::A long file name.bin'");
    }

    ListViewItem Item(string name)
    {
        return form.listView1.Items.Cast<ListViewItem>().Single(i => i.Text == name);
    }

    string Row(string name)
    {
        return string.Join("|", Item(name).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
    }

    string[] Names()
    {
        return form.listView1.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    /// <summary>
    /// Recovers just the named row into the test folder and checks that the bytes match data.
    /// </summary>
    void AssertRecovers(string name)
    {
        Item(name).Selected = true;
        Assert.Equal(1, form.RecoverFiles(dir));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, name)));
    }

    [Fact]
    public void Fat16DriveIsListedScannedAndItsDeletedFileRecovered()
    {
        Fat16();
        form.ListDrives();
        Assert.Equal(new object[] { "E: FAT" }, form.cmbDrives.Items.Cast<object>());
        Assert.Null(form.ScanDrive("E"));
        ITreeNode docs = (ITreeNode)form.treeView1.Nodes[0].Nodes.Cast<TreeNode>().Single();
        Assert.Equal("DOCS", docs.Text);
        Assert.Matches(@"^A long file name.bin\|5000\|\d{4}-\d\d-\d\d \d\d:\d\d\|Deleted$", Row("A long file name.bin"));
        AssertRecovers("A long file name.bin");

        form.ReadFolder(docs, true);
        Assert.EndsWith("|Existing", Row("NOTE.TXT"));
        // With IsExiting set, RecoverFiles stops before its first file. The flag is static, so
        // finally clears it for the other tests.
        Registration.IsExiting = true;
        try
        {
            Item("NOTE.TXT").Selected = true;
            Assert.Equal(0, form.RecoverFiles(dir));
            Assert.False(File.Exists(Path.Combine(dir, "NOTE.TXT")));
        }
        finally
        {
            Registration.IsExiting = false;
        }
    }

    [Fact]
    public void Fat32DeletedFileInAFolderIsRecovered()
    {
        // A FAT32 image of 40000 KiB; the deleted GONE.BIN lists under its short name with the
        // lost first letter.
        Image("mkfs.fat -C -F 32 e.img 40000 && mmd -i e.img ::SUB && mcopy -i e.img data.bin ::SUB/GONE.BIN && mdel -i e.img ::SUB/GONE.BIN");
        form.ListDrives();
        Assert.Equal("E: FAT32", form.cmbDrives.Items[0]);
        Assert.Null(form.ScanDrive("E"));
        form.ReadFolder((ITreeNode)form.treeView1.Nodes[0].Nodes[0], true);
        Assert.StartsWith("_ONE.BIN|5000|", Row("_ONE.BIN"));
        AssertRecovers("_ONE.BIN");
    }

    [Fact]
    public void HeaderClicksSortAscendingThenDescending()
    {
        Fat16();
        form.ScanDrive("E");
        form.ReadFolder((ITreeNode)form.treeView1.Nodes[0].Nodes[0], true);
        form.listView1_ColumnClick(null, new ColumnClickEventArgs(0));
        Assert.Equal(new[] { "B.TXT", "NOTE.TXT" }, Names());
        form.listView1_ColumnClick(null, new ColumnClickEventArgs(0));
        Assert.Equal(new[] { "NOTE.TXT", "B.TXT" }, Names());
    }

    [Fact]
    public void DeviceChangeRefreshesDrivesAndClearsARemovedOne()
    {
        form.ListDrives();
        Assert.Empty(form.cmbDrives.Items);
        Assert.Equal("No pen drive found.", form.lblStatus.Text);
        Fat16();
        // Unit mask 1 << 4 names drive E.
        form.Send(0x0219, 0x8000, 1 << 4);
        Assert.Equal(new object[] { "E: FAT" }, form.cmbDrives.Items.Cast<object>());

        form.ScanDrive("E");
        File.Delete(Path.Combine(dir, "e.img"));
        // Removal of E clears the scanned tree, and the refreshed drive list is empty once the
        // image is gone.
        form.Send(0x0219, 0x8004, 1 << 4);
        Assert.Empty(form.treeView1.Nodes);
        Assert.Empty(form.cmbDrives.Items);
    }

    [Fact]
    public void DriveThatIsNotFatOrIsGoneGivesNoScan()
    {
        // A 1 MiB image of zeros lists as "E:" with no file system name and is refused; once it is
        // deleted, the drive cannot be opened.
        File.WriteAllBytes(Path.Combine(dir, "e.img"), new byte[1 << 20]);
        form.ListDrives();
        Assert.Equal(new object[] { "E:" }, form.cmbDrives.Items.Cast<object>());
        Assert.NotNull(form.ScanDrive("E"));
        Assert.Empty(form.treeView1.Nodes);

        File.Delete(Path.Combine(dir, "e.img"));
        Assert.NotNull(form.ScanDrive("E"));
        Assert.Empty(form.treeView1.Nodes);
    }
}
