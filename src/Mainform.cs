/*
 * Reads removable FAT16 and FAT32 volumes sector by sector, shows their folders in the tree and
 * their files, existing and deleted, in the list, and copies selected files back out of their
 * clusters. ListDrives fills the drive list. ScanDrive opens the raw volume, works out the layout
 * from the boot sector into the shared fields and loads the FAT; ReadFolder, Clusters and
 * RecoverFiles all depend on these, so a scan must come first. ReadFolder parses 32-byte directory
 * entries from the FAT16 root region or from a cluster chain that Clusters follows through the
 * FAT. Registration.IsBusy and IsExiting tie the running loops to the closing of the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PEN_Drive
{
    public partial class Mainform : Form
    {
        /// <summary>
        /// Win32 values: the CreateFile access, share and creation flags, the seek origin, and the
        /// WM_DEVICECHANGE message with its arrival, removal and volume codes.
        /// </summary>
        const UInt32 GENERIC_READ = 0x80000000;
        const UInt32 GENERIC_WRITE = 0x40000000;
        const UInt32 FILE_SHARE_READ = 0x1;
        const UInt32 FILE_SHARE_WRITE = 0x2;
        const UInt32 CREATE_ALWAYS = 2;
        const UInt32 OPEN_EXISTING = 3;
        const UInt32 FILE_BEGIN = 0;
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int DBT_DEVTYP_VOLUME = 2;
        static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Compares list rows for listView1; listView1_ColumnClick changes its column and order.
        /// </summary>
        ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();
        /// <summary>
        /// Raw handle of the scanned volume. INVALID_HANDLE_VALUE means none is open; ClearDrive
        /// closes the handle and puts this value back.
        /// </summary>
        IntPtr hDrive = INVALID_HANDLE_VALUE;
        /// <summary>
        /// Letter of the scanned drive. It is set only once a scan succeeds and is emptied by
        /// ClearDrive; WndProc uses it to tell whether a removed volume is the one shown.
        /// </summary>
        String Drive = "";
        /// <summary>
        /// "FAT" or "FAT32" after a successful scan. It chooses how the root is read, the width of
        /// a FAT entry, and whether start clusters have a high half.
        /// </summary>
        String FileSystem = "";
        /// <summary>
        /// ClusterSize is in bytes. ClusterCount counts the data clusters, so valid cluster numbers
        /// run from 2 to ClusterCount + 1.
        /// </summary>
        UInt32 ClusterSize, ClusterCount;
        /// <summary>
        /// Byte offsets: RootStart is the end of the FAT copies, where FAT16 keeps its fixed root
        /// folder, and DataStart is where cluster 2 begins.
        /// </summary>
        UInt64 RootStart, DataStart;
        /// <summary>
        /// Bytes in the FAT16 root region; 0 for FAT32, whose root is a cluster chain.
        /// </summary>
        UInt32 RootSize;
        /// <summary>
        /// The first FAT copy, plus two bytes of padding.
        /// </summary>
        byte[] FAT;

        public Mainform()
        {
            InitializeComponent();
            // The sorter is attached after InitializeComponent, because that call creates
            // listView1.
            listView1.ListViewItemSorter = lvwColumnSorter;
            // Two 16x16 images go into the image list the tree uses: index 0 goldenrod and index 1
            // indian red, each a filled rectangle. ReadFolder passes 0 for existing folders and 1
            // for deleted ones as the third ITreeNode argument.
            foreach (Color color in new Color[] { Color.Goldenrod, Color.IndianRed })
            {
                Bitmap folder = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(folder))
                    g.FillRectangle(new SolidBrush(color), 1, 3, 14, 11);
                imageList1.Images.Add(folder);
            }
        }

        private void Mainform_Load(object sender, EventArgs e)
        {
            // The drive list is filled once at start; WndProc refreshes it later.
            ListDrives();
        }

        // Lists the removable drives with their file systems.
        internal void ListDrives()
        {
            cmbDrives.Items.Clear();
            // Each letter from A to Z is tried. An item reads like "E: FAT", and Trim leaves just
            // "E:" when no file system name comes back.
            for (char letter = 'A'; letter <= 'Z'; letter++)
                if (APIs.GetDriveType(letter + ":\\") == (int)Drivestype.DRIVE_REMOVABLE)
                    cmbDrives.Items.Add((letter + ": " + APIs.GetFileSystem(letter + ":\\")).Trim());
            // The first drive is preselected, so Scan works without the user picking one.
            if (cmbDrives.Items.Count > 0)
                cmbDrives.SelectedIndex = 0;
            lblStatus.Text = cmbDrives.Items.Count == 0 ? "No pen drive found." : "";
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            if (cmbDrives.SelectedItem == null)
            {
                MessageBox.Show("Please insert a pen drive first.", Text);
                return;
            }
            // The item's first character is the drive letter, e.g. "E" from "E: FAT".
            String error = ScanDrive(cmbDrives.SelectedItem.ToString().Substring(0, 1));
            if (error != null)
                MessageBox.Show(error, Text);
        }

        // Opens the drive, reads its boot sector and FAT, and shows its root folder. Returns what went wrong, or null.
        internal String ScanDrive(String drive)
        {
            // The earlier drive is closed and the views emptied even if this scan then fails.
            ClearDrive();
            // The \\.\E: form opens the whole volume for raw reads; both share flags let the
            // system keep using the volume meanwhile.
            hDrive = APIs.CreateFile("\\\\.\\" + drive + ":", GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
            if (hDrive == INVALID_HANDLE_VALUE)
                return "The drive " + drive + ": cannot be opened.";

            FileSystem = APIs.GetFileSystem(drive + ":\\");
            // The boot sector is the first 512 bytes; its fields give the layout worked out below.
            byte[] boot = ReadDrive(0, 512);
            UInt32 bytesPerSector, reservedSectors, numFAT, sectorsPerFAT, totalSectors, rootSectors = 0, rootCluster = 0;
            if (FileSystem == "FAT")
            {
                FATBootSector16 bs = ToStructure<FATBootSector16>(boot, 0);
                bytesPerSector = bs.BytesPerSector;
                ClusterSize = bs.SectorsPerCluster * bytesPerSector;
                reservedSectors = bs.ReservedSectors;
                numFAT = bs.NumFAT;
                sectorsPerFAT = bs.SectorsPerFAT16;
                // The 16-bit count is 0 when the volume is too large for it, and then the 32-bit
                // field holds the count.
                totalSectors = bs.TotalSectors16 != 0 ? bs.TotalSectors16 : bs.TotalSectors32;
                // The fixed root folder takes 32 bytes per entry, rounded up to whole sectors: 512
                // entries × 32 = 16384 bytes = 32 sectors of 512 bytes.
                rootSectors = ((UInt32)bs.RootDirectoryEntries * 32 + bytesPerSector - 1) / bytesPerSector;
            }
            else if (FileSystem == "FAT32")
            {
                FATBootSector32 bs = ToStructure<FATBootSector32>(boot, 0);
                bytesPerSector = bs.BytesPerSector;
                ClusterSize = bs.SectorsPerCluster * bytesPerSector;
                reservedSectors = bs.ReservedSectors;
                numFAT = bs.NumFAT;
                sectorsPerFAT = bs.SectorsPerFAT32;
                totalSectors = bs.TotalSectors32;
                // FAT32 keeps its root in a cluster chain, so rootSectors stays 0 and this start
                // cluster is used instead.
                rootCluster = bs.RootStartCluster;
            }
            else
            {
                // Closes the handle opened above, since nothing on this volume can be read.
                ClearDrive();
                return "The drive " + drive + ": has no FAT16 or FAT32 file system.";
            }

            // Worked example: 512-byte sectors, 4 reserved sectors, 2 FATs of 32 sectors and 32
            // root sectors give fatStart 2048, RootStart 2048 + 2×32×512 = 34816, RootSize 16384
            // and DataStart 51200. For FAT32, RootSize is 0, so DataStart equals RootStart.
            UInt64 fatStart = (UInt64)reservedSectors * bytesPerSector;
            RootStart = fatStart + (UInt64)numFAT * sectorsPerFAT * bytesPerSector;
            RootSize = rootSectors * bytesPerSector;
            DataStart = RootStart + RootSize;
            // The sectors left after the reserved, FAT and root regions are divided by sectors per
            // cluster; integer division drops a partial cluster at the end.
            ClusterCount = (totalSectors - reservedSectors - numFAT * sectorsPerFAT - rootSectors) / (ClusterSize / bytesPerSector);
            // Only the first FAT copy is read.
            FAT = ReadDrive(fatStart, sectorsPerFAT * bytesPerSector);
            Array.Resize(ref FAT, FAT.Length + 2); // FAT16's last entry is read through the 32-bit view too
            Drive = drive;

            // The root node carries cluster 0 for FAT16, which ReadFolder takes as the fixed root
            // region, or the FAT32 root cluster.
            ITreeNode root = new ITreeNode(rootCluster, drive + ":", 0);
            treeView1.Nodes.Add(root);
            // Lists the root's files and adds its sub-folders. Expand then raises BeforeExpand,
            // which reads those sub-folders in turn.
            ReadFolder(root, true);
            root.Expand();
            return null;
        }

        // Forgets the drive shown: closes it and empties the tree and the list.
        void ClearDrive()
        {
            if (hDrive != INVALID_HANDLE_VALUE)
                APIs.CloseHandle(hDrive);
            hDrive = INVALID_HANDLE_VALUE;
            Drive = "";
            treeView1.Nodes.Clear();
            listView1.Items.Clear();
        }

        // Reads whole sectors from the drive, from a byte offset.
        unsafe byte[] ReadDrive(UInt64 offset, UInt32 size)
        {
            // LARGE_INTEGER splits the 64-bit offset into the low and high 32-bit halves that
            // SetFilePointer takes. Callers pass sector-aligned offsets and sizes in whole
            // sectors, as raw volume reads need.
            LARGE_INTEGER position = new LARGE_INTEGER();
            position.Value = offset;
            APIs.SetFilePointer(hDrive, position.lowpart, ref position.highpart, FILE_BEGIN);
            byte[] buffer = new byte[size];
            UInt32 read = 0;
            // fixed pins the buffer so ReadFile can write into it.
            fixed (byte* pBuffer = buffer)
                APIs.ReadFile(hDrive, pBuffer, size, &read, 0);
            return buffer;
        }

        /// <summary>
        /// Copies the bytes at offset into a new T by pinning the array and marshalling from that
        /// element. The bytes from offset through the size of T must lie inside data, which is why
        /// FAT is padded. The pin is freed in finally even when marshalling throws.
        /// </summary>
        static T ToStructure<T>(byte[] data, int offset)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(data, offset), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        // Reads up to count clusters of a chain. A free FAT entry, as after a deletion, goes on with the next cluster.
        IEnumerable<byte[]> Clusters(UInt32 cluster, UInt32 count)
        {
            // The loop ends after count clusters, on a cluster number outside 2..ClusterCount + 1
            // (which covers end-of-chain marks and the reserved values 0 and 1), or once exit is
            // requested. Cluster N starts at DataStart + (N − 2) × ClusterSize.
            for (; count > 0 && cluster >= 2 && cluster < ClusterCount + 2 && !Registration.IsExiting; count--)
            {
                yield return ReadDrive(DataStart + (UInt64)(cluster - 2) * ClusterSize, ClusterSize);
                // A FAT32 entry is 4 bytes and a FAT16 entry 2, so FAT16 cluster 5 is read at byte
                // 10 and FAT32 cluster 5 at byte 20.
                FATClustersEntry entry = ToStructure<FATClustersEntry>(FAT, (int)cluster * (FileSystem == "FAT32" ? 4 : 2));
                // Only the low 28 bits of a FAT32 entry are the cluster number.
                UInt32 next = FileSystem == "FAT32" ? entry.ClusterNumberFAT32 & 0x0FFFFFFF : entry.ClusterNumberFAT16;
                cluster = next == 0 ? cluster + 1 : next;
                // Because this is an iterator, each read happens only when the caller asks for the
                // next cluster, and the window gets to answer between clusters.
                Application.DoEvents();
            }
        }

        // While a scan or recovery runs, the loops let the window answer (DoEvents) but take no new work from it.
        void SetBusy(bool busy)
        {
            Registration.IsBusy = busy;
            // Disabling pnlTop also disables the drive list and both buttons.
            pnlTop.Enabled = treeView1.Enabled = listView1.Enabled = !busy;
        }

        UInt32 StartCluster(ShortFileName entry)
        {
            // E.g. a high half of 1 and a low half of 2 give cluster 65538. FAT16 has no high half
            // and uses the low one alone.
            return FileSystem == "FAT32" ? (UInt32)entry.StartClusterNumberH << 16 | entry.StartClusterNumberL : entry.StartClusterNumberL;
        }

        // Reads a node's folder: its sub-folders go under the node the first time, its files into the list when asked.
        internal void ReadFolder(ITreeNode node, bool showFiles)
        {
            SetBusy(true);
            if (showFiles)
                listView1.Items.Clear();
            UInt32 cluster = node.GetNodeClusterNumber();
            // The FAT16 root (cluster 0) is read in one piece from its fixed region. Any other
            // folder is a cluster chain, bounded by ClusterCount so that a looping chain still
            // ends.
            IEnumerable<byte[]> blocks = FileSystem == "FAT" && cluster == 0 ? new byte[][] { ReadDrive(RootStart, RootSize) } : Clusters(cluster, ClusterCount);
            // Long-name parts build up here, across entries and across clusters, until the short
            // entry they belong to is reached.
            String longName = "";
            foreach (byte[] block in blocks)
            {
                int i = 0;
                // Entries are 32 bytes each; a first byte of 0 marks the end of the folder.
                for (; i < block.Length && block[i] != 0x00; i += 32)
                {
                    ShortFileName entry = ToStructure<ShortFileName>(block, i);
                    // Attribute 0x0F marks a long-name part. Parts come before their short entry
                    // in reverse order, so each is put in front: a 20-character name arrives as
                    // the part holding characters 14 to 20, then the one holding 1 to 13.
                    if (entry.Attribute == 0x0F)
                    {
                        longName = LongNamePart(ToStructure<LongFileName>(block, i)) + longName;
                        continue;
                    }
                    // 0xE5 in the first byte marks a deleted entry.
                    bool deleted = entry.SFileName1 == 0xE5;
                    String name = longName != "" ? longName : ShortName(entry);
                    // The gathered long name belongs to this entry only, so it is reset whatever
                    // the entry turns out to be.
                    longName = "";
                    // Bit 0x08 marks the volume label; "." and ".." point at the folder itself and
                    // its parent.
                    if ((entry.Attribute & 0x08) != 0 || name == "." || name == "..")
                        continue;
                    if ((entry.Attribute & 0x10) != 0)
                    {
                        // Sub-folders are added only on the node's first read, so selecting it
                        // again lists its files without duplicating its children.
                        if (!node.Traced)
                            node.Nodes.Add(new ITreeNode(StartCluster(entry), name, deleted ? 1 : 0));
                    }
                    else if (showFiles)
                    {
                        ListViewItem item = new ListViewItem(new String[] { name, entry.Filesize.ToString(), Modified(entry), deleted ? "Deleted" : "Existing" });
                        // The raw entry travels with the row; RecoverFiles takes the file's size
                        // and start cluster from it.
                        item.Tag = entry;
                        listView1.Items.Add(item);
                    }
                }
                // i stops short of the block's end only when the end mark was found, and then no
                // later cluster is read.
                if (i < block.Length)
                    break;
            }
            // Set after the read, so BeforeExpand and later reads do not add this node's
            // sub-folders again.
            node.Traced = true;
            SetBusy(false);
        }

        static String LongNamePart(LongFileName part)
        {
            // Each part holds 13 UTF-16 code units; 0x0000 ends the name and 0xFFFF pads the rest.
            String name = "";
            foreach (UInt16 c in new UInt16[] { part.FileName_Part0, part.FileName_Part1, part.FileName_Part2, part.FileName_Part3, part.FileName_Part4, part.FileName_Part5, part.FileName_Part6,
                                                 part.FileName_Part7, part.FileName_Part8, part.FileName_Part9, part.FileName_Part10, part.FileName_Part11, part.FileName_Part12 })
            {
                if (c == 0x0000 || c == 0xFFFF)
                    break;
                name += (char)c;
            }
            return name;
        }

        // The 8.3 name; a deleted one has '_' for its lost first character.
        static String ShortName(ShortFileName entry)
        {
            // Both fields are padded with spaces, so "NOTE    " and "TXT" become "NOTE.TXT"; a
            // name with a blank extension gets no dot.
            String name = Encoding.ASCII.GetString(new byte[] { entry.SFileName1, entry.SFileName2, entry.SFileName3, entry.SFileName4, entry.SFileName5, entry.SFileName6, entry.SFileName7, entry.SFileName8 }).TrimEnd();
            String ext = Encoding.ASCII.GetString(new byte[] { entry.SExtension1, entry.SExtension2, entry.SExtension3 }).TrimEnd();
            // E.g. a deleted GONE.BIN reads back as _ONE.BIN.
            if (entry.SFileName1 == 0xE5)
                name = "_" + name.Substring(1);
            return ext == "" ? name : name + "." + ext;
        }

        static String Modified(ShortFileName entry)
        {
            // FAT packs the date as years since 1980 in bits 9 to 15, the month in bits 5 to 8 and
            // the day in bits 0 to 4. It packs the time as hours in bits 11 to 15 and minutes in
            // bits 5 to 10; seconds are left out.
            return String.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}", 1980 + (entry.LastModifyDate >> 9), (entry.LastModifyDate >> 5) & 0x0F, entry.LastModifyDate & 0x1F,
                                 entry.LastModifyTime >> 11, (entry.LastModifyTime >> 5) & 0x3F);
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selecting a folder replaces the list with that folder's files.
            ReadFolder((ITreeNode)e.Node, true);
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Reads each child that has not been read yet, without touching the list, so its own
            // sub-folders appear before it is shown; deeper levels wait for their own expansion.
            foreach (ITreeNode child in e.Node.Nodes)
                if (!child.Traced)
                    ReadFolder(child, false);
        }

        internal void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again flips the order; a different column starts
            // ascending.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                lvwColumnSorter.Order = lvwColumnSorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }
            listView1.Sort();
        }

        private void btnRecover_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select the files to recover first.", Text);
                return;
            }
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
                return;
            int recovered = RecoverFiles(folderBrowserDialog1.SelectedPath);
            // No result is shown when closing was asked for during the recovery.
            if (!Registration.IsExiting)
                MessageBox.Show(recovered + " file(s) recovered to " + folderBrowserDialog1.SelectedPath, Text);
        }

        // Writes each selected file from its clusters to the destination folder, exactly its size. Returns how many were recovered.
        internal int RecoverFiles(String destination)
        {
            int recovered = 0;
            SetBusy(true);
            foreach (ListViewItem item in listView1.SelectedItems)
            {
                if (Registration.IsExiting)
                    break;
                ShortFileName entry = (ShortFileName)item.Tag;
                // The file is named by the row text, long or short. CREATE_ALWAYS replaces any
                // file of that name, and a file that cannot be created is skipped.
                IntPtr hFile = APIs.CreateFile(Path.Combine(destination, item.Text), GENERIC_WRITE, 0, 0, CREATE_ALWAYS, 0, 0);
                if (hFile == INVALID_HANDLE_VALUE)
                    continue;
                UInt32 left = entry.Filesize, written = 0;
                // The cluster count rounds up: 5000 bytes with 512-byte clusters need 10 clusters.
                // A deleted file's FAT entries are 0, so Clusters then goes on through consecutive
                // clusters.
                foreach (byte[] data in Clusters(StartCluster(entry), (UInt32)(((UInt64)left + ClusterSize - 1) / ClusterSize)))
                {
                    // Only the bytes still owed are written, so the last of those 10 clusters
                    // gives 5000 − 9 × 512 = 392 bytes.
                    APIs.WriteFile(hFile, data, Math.Min(left, ClusterSize), ref written, 0);
                    left -= Math.Min(left, ClusterSize);
                }
                APIs.CloseHandle(hFile);
                // A file counts only when the chain supplied all of its bytes; one cut short by
                // the chain or by exiting is not counted.
                if (left == 0)
                    recovered++;
            }
            SetBusy(false);
            return recovered;
        }

        private void Mainform_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes sets IsExiting, which ends the Clusters and RecoverFiles loops, and the window
            // then closes; No cancels the closing.
            if (Registration.IsBusy)
            {
                if (MessageBox.Show("A scan or recovery is running. Stop it and exit?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    Registration.IsExiting = true;
                else
                    e.Cancel = true;
            }
        }

        // A pen drive plugged in or out: the drive list is made anew, and a removed drive that is shown is cleared.
        protected override void WndProc(ref Message m)
        {
            // Only device arrival and removal are handled here; other messages go straight to the
            // base.
            if (m.Msg == WM_DEVICECHANGE && (m.WParam.ToInt64() == DBT_DEVICEARRIVAL || m.WParam.ToInt64() == DBT_DEVICEREMOVECOMPLETE))
            {
                // LParam points at a broadcast header; only volume notices carry a unit mask.
                DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
                if (volume.dbcv_devicetype == DBT_DEVTYP_VOLUME)
                {
                    ListDrives();
                    // Bit n of the unit mask stands for drive letter A + n, so E is bit 4, value
                    // 16.
                    if (m.WParam.ToInt64() == DBT_DEVICEREMOVECOMPLETE && Drive != "" && (volume.dbcv_unitmask & (1 << (Drive[0] - 'A'))) != 0)
                        ClearDrive();
                }
            }
            // The base handling runs for every message, handled here or not.
            base.WndProc(ref m);
        }
    }
}
