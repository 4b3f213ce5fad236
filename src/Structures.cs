/*
 * Declares the byte layouts used to read raw FAT volumes: FAT16-style and FAT32 boot sectors,
 * 32-byte short and long directory entries, FAT table entries and a 64-bit value split into
 * halves. It also declares the GetDriveType codes and the volume header of device-change
 * notifications. The Pack = 1 sequential layouts follow on-disk byte order, so a sector buffer can
 * be marshalled straight into a struct; changing the field order or sizes would shift every later
 * field.
 */
using System;
using System.Runtime.InteropServices;

namespace PEN_Drive
{
    class Structures
    {
        }

        /// <summary>
        /// The halves overlay Value at offset 0, so on little-endian x86 a Value of 0x100000002
        /// reads as lowpart 2 and highpart 1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct LARGE_INTEGER
        {
            [FieldOffset(0)]
            public UInt32 lowpart;
            [FieldOffset(4)]
            public Int32 highpart;
            [FieldOffset(0)]
            public UInt64 Value;
        }


        /// <summary>
        /// Both fields start at offset 0, so the FAT16 field reads the low 16 bits of the same four
        /// bytes that the FAT32 field covers.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct FATClustersEntry
        {
            [FieldOffset(0)]
            public UInt16 ClusterNumberFAT16;
            [FieldOffset(0)]
            public UInt32 ClusterNumberFAT32;
        }

        /// <summary>
        /// A 32-byte long-name directory entry whose Attribute is 0x0F under the FAT standard. Its
        /// 13 UTF-16 name units are split into runs of 5, 6 and 2 around the attribute, checksum
        /// and reserved_2 fields, and sequenceNo orders the pieces of one name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LongFileName
        {
            public byte sequenceNo;
            public UInt16 FileName_Part0;
            public UInt16 FileName_Part1;
            public UInt16 FileName_Part2;
            public UInt16 FileName_Part3;
            public UInt16 FileName_Part4;
            public byte Attribute;
            public byte reserved_1;
            public byte checksum;
            public UInt16 FileName_Part5;
            public UInt16 FileName_Part6;
            public UInt16 FileName_Part7;
            public UInt16 FileName_Part8;
            public UInt16 FileName_Part9;
            public UInt16 FileName_Part10;
            public UInt16 reserved_2;
            public UInt16 FileName_Part11;
            public UInt16 FileName_Part12;
        }

        /// <summary>
        /// The values match the codes GetDriveType returns, so its int result can be cast to this
        /// enum.
        /// </summary>
        public enum Drivestype
        {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6
        }

        /// <summary>
        /// Four ints with default sequential layout, 16 bytes in all. dbcv_unitmask has bit 0 for
        /// A:, bit 1 for B: and so on, so a mask of 0x10 (bit 4) means E:.
        /// </summary>
        public struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
        }

        /// <summary>
        /// Covers the first 62 bytes of a FAT16-style boot sector: jump and OEM name, the parameter
        /// block from BytesPerSector at offset 11, then the extended fields ending with FATName at
        /// offset 54. TotalSectors16 is zero when the count needs more than 16 bits, and
        /// TotalSectors32 holds it then. VolumeName and FATName are fixed, space-padded ANSI text
        /// of 11 and 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FATBootSector16
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] JUMP_CODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OEM_NAME;
            public UInt16 BytesPerSector;
            public byte SectorsPerCluster;
            public UInt16 ReservedSectors;
            public byte NumFAT;
            public UInt16 RootDirectoryEntries;
            public UInt16 TotalSectors16;
            public byte MediaDescriptor;
            public UInt16 SectorsPerFAT16;
            public UInt16 SectorsPerTrack;
            public UInt16 NumberofHeads;
            public UInt32 NumHiddenSectors;
            public UInt32 TotalSectors32;
            public byte LogicalDriveNumber;
            public byte Unused;
            public byte ExtendedSignature;
            public UInt32 SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
            public string VolumeName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string FATName;
        }

        /// <summary>
        /// Shares the first 36 bytes with FATBootSector16, then adds the FAT32 fields from
        /// SectorsPerFAT32 at offset 36 to FATName at offset 82, 90 bytes in all. On FAT32,
        /// SectorsPerFAT16 and RootDirectoryEntries are zero, and the root directory is a cluster
        /// chain that begins at RootStartCluster.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FATBootSector32
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] JUMP_CODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OEM_NAME;
            public UInt16 BytesPerSector;
            public byte SectorsPerCluster;
            public UInt16 ReservedSectors;
            public byte NumFAT;
            public UInt16 RootDirectoryEntries;
            public UInt16 TotalSectors16;
            public byte MediaDescriptor;
            public UInt16 SectorsPerFAT16;
            public UInt16 SectorsPerTrack;
            public UInt16 NumberofHeads;
            public UInt32 NumHiddenSectors;
            public UInt32 TotalSectors32;
            public UInt32 SectorsPerFAT32;
            public UInt16 Flags;
            public UInt16 Version;
            public UInt32 RootStartCluster;
            public UInt16 FS_InfoSector;
            public UInt16 BackupBootSector;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] Reserved;
            public byte LogicalDriveNumber;
            public byte Unused;
            public byte ExtendedSignature;
            public UInt32 SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
            public string VolumeName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string FATName;
        }

        /// <summary>
        /// A 32-byte 8.3 directory entry with a space-padded name and extension. Under the FAT
        /// standard, a first name byte of 0xE5 marks a deleted entry and 0x00 marks the end of the
        /// directory. The start cluster is (StartClusterNumberH &lt;&lt; 16) | StartClusterNumberL,
        /// so H = 1 and L = 2 give cluster 65538; on FAT16 the high word is zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ShortFileName
        {
            public byte SFileName1;
            public byte SFileName2;
            public byte SFileName3;
            public byte SFileName4;
            public byte SFileName5;
            public byte SFileName6;
            public byte SFileName7;
            public byte SFileName8;
            public byte SExtension1;
            public byte SExtension2;
            public byte SExtension3;
            public byte Attribute;
            public UInt16 Reserved;
            public UInt16 CreatedTime;
            public UInt16 CreatedDate;
            public UInt16 LastAccessDate;
            public UInt16 StartClusterNumberH;
            public UInt16 LastModifyTime;
            public UInt16 LastModifyDate;
            public UInt16 StartClusterNumberL;
            public UInt32 Filesize;
        }
}
