using System.Runtime.InteropServices;
using System.Text;
using System;

namespace PEN_Drive
{
    class APIs
    {
        //Getting the type of a logical drive
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal extern static int GetDriveType(string Drive);

        //Setting file pointer
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal extern static UInt32 SetFilePointer(IntPtr hFile, UInt32 lDistanceToMove, ref int lpDistanceToMoveHigh, UInt32 dwMoveMethod);

        //File read functions from physical disks or logical drivers
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal unsafe extern static bool ReadFile(IntPtr hFile, void* pBuffer, UInt32 NumberOfBytesToRead, UInt32* pNumberOfBytesRead, UInt32 Overlapped);

        //Returning a handle to the file,drive or disk specified in the name parameter
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal extern static IntPtr CreateFile(string FileName, UInt32 DesiredAccess, UInt32 ShareMode, UInt32 SecurityAttributes, UInt32 CreationDisposition, UInt32 FlagsAndAttributes, Int32 hTemplateFile);

        //Closing an open file handle
        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        internal extern static bool CloseHandle(IntPtr hObject);
        
        //Writing to an opened file
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal extern static bool WriteFile(IntPtr hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToWrite, ref UInt32 lpNumberOfBytesWritten, UInt32 Overlapped);

        //Returning the file system format from the system
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal extern static bool GetVolumeInformation(string Volume, StringBuilder VolumeName, UInt32 VolumeNameSize, out UInt32 SerialNumber, out UInt32 MaximumComponentLength, out UInt32 Flags, StringBuilder FileSystem, UInt32 FileSystem_size);
              
        
        /// <summary>
        /// Returns the file system name of a volume, such as "FAT32" or "NTFS", or an empty string
        /// when the call fails. The drive must be given as a root path with a trailing backslash,
        /// such as "E:\".
        /// </summary>
        public static string GetFileSystem(String logicaldrive)
        {
            uint serial, maxnamelen, flags;
            StringBuilder volumename = new StringBuilder(256);
            StringBuilder fsname = new StringBuilder(256);
            
            // The sizes passed are capacity minus one, 255 characters, which leaves room for the
            // terminating null in each 256-character buffer.
            if (GetVolumeInformation(logicaldrive, volumename, (uint)(volumename.Capacity-1), out serial,out maxnamelen,out flags,fsname, (uint)(fsname.Capacity-1)))
                return fsname.ToString();
            else
                return "";
        }
    }
}
