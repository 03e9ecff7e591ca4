// Stand-in for the CallbackFS storage driver's .NET library (the kernel driver and its library
// cannot be had here). Only the members LocalDrive calls. The licence check stays in force:
// SetRegistrationKey always refuses, so the driver is never initialised, nothing is mounted and
// no callback comes from the system. The On... slots keep the handlers the program registers, so
// the driver's part (calling them with its CbFs... objects) can be played by a harness.
using System;

namespace CallbackFS
{
    public class ECBFSError : Exception
    {
        public ECBFSError(string message) : base(message) { }
    }

    public struct SERVICE_STATUS { }

    public struct CBFS_LARGE_INTEGER { public long QuadPart; }

    public class CbFsFileInfo
    {
        public CbFsFileInfo(string fileName) { FileName = fileName; }
        public string FileName { get; private set; }
        public IntPtr UserContext;
    }

    public class CbFsHandleInfo { public IntPtr UserContext; }

    public class CbFsDirectoryEnumerationInfo { public IntPtr UserContext; }

    public class CbFsNamedStreamsEnumerationInfo { public IntPtr UserContext; }

    public delegate void CbFsMountEvent(CallbackFileSystem Sender);
    public delegate void CbFsUnmountEvent(CallbackFileSystem Sender);
    public delegate void CbFsStorageEjectedEvent(CallbackFileSystem Sender);
    public delegate void CbFsGetVolumeSizeEvent(CallbackFileSystem Sender, ref long TotalNumberOfSectors, ref long NumberOfFreeSectors);
    public delegate void CbFsGetVolumeLabelEvent(CallbackFileSystem Sender, ref string VolumeLabel);
    public delegate void CbFsSetVolumeLabelEvent(CallbackFileSystem Sender, string VolumeLabel);
    public delegate void CbFsGetVolumeIdEvent(CallbackFileSystem Sender, ref uint VolumeID);
    public delegate void CbFsCreateFileEvent(CallbackFileSystem Sender, string FileName, uint DesiredAccess, uint FileAttributes, uint ShareMode, CbFsFileInfo FileInfo, CbFsHandleInfo HandleInfo);
    public delegate void CbFsOpenFileEvent(CallbackFileSystem Sender, string FileName, uint DesiredAccess, uint FileAttributes, uint ShareMode, CbFsFileInfo FileInfo, CbFsHandleInfo HandleInfo);
    public delegate void CbFsCloseFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, CbFsHandleInfo HandleInfo);
    public delegate void CbFsGetFileInfoEvent(CallbackFileSystem Sender, string FileName, ref bool FileExists, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref long EndOfFile, ref long AllocationSize, ref CBFS_LARGE_INTEGER FileId, ref uint FileAttributes, ref string ShortFileName, ref string RealFileName);
    public delegate void CbFsEnumerateDirectoryEvent(CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, CbFsHandleInfo HandleInfo, CbFsDirectoryEnumerationInfo EnumerationInfo, string Mask, int Index, bool Restart, ref bool FileFound, ref string FileName, ref string ShortFileName, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref long EndOfFile, ref long AllocationSize, ref CBFS_LARGE_INTEGER FileId, ref uint FileAttributes);
    public delegate void CbFsCloseDirectoryEnumerationEvent(CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, CbFsDirectoryEnumerationInfo EnumerationInfo);
    public delegate void CbFsCloseNamedStreamsEnumerationEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, CbFsNamedStreamsEnumerationInfo EnumerationInfo);
    public delegate void CbFsSetAllocationSizeEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, long AllocationSize);
    public delegate void CbFsSetEndOfFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, long EndOfFile);
    public delegate void CbFsSetFileAttributesEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, CbFsHandleInfo HandleInfo, DateTime CreationTime, DateTime LastAccessTime, DateTime LastWriteTime, uint FileAttributes);
    public delegate void CbFsCanFileBeDeletedEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, CbFsHandleInfo HandleInfo, ref bool CanBeDeleted);
    public delegate void CbFsDeleteFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo);
    public delegate void CbFsRenameOrMoveFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, string NewFileName);
    public delegate void CbFsReadFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, long Position, byte[] Buffer, int BytesToRead, ref int BytesRead);
    public delegate void CbFsWriteFileEvent(CallbackFileSystem Sender, CbFsFileInfo FileInfo, long Position, byte[] Buffer, int BytesToWrite, ref int BytesWritten);
    public delegate void CbFsIsDirectoryEmptyEvent(CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, string FileName, ref bool IsEmpty);

    public class CallbackFileSystem
    {
        // No driver is installed on this machine and no licence key is accepted.
        static void Refuse()
        {
            throw new ECBFSError("The license key is not valid");
        }

        /// <summary>
        /// Throws for any key, so no key is ever accepted; the real library takes a valid licence
        /// key and throws only for an invalid one.
        /// </summary>
        public static void SetRegistrationKey(string Key) { Refuse(); }

        public static void GetModuleStatus(string ProductName, int Module, ref bool Installed, ref int FileVersionHigh, ref int FileVersionLow, ref SERVICE_STATUS ServiceStatus)
        {
            // Always reports the driver as not installed with version 0.0, whatever is on the
            // machine, where the real call reads the installed driver's state; ServiceStatus is
            // left as passed.
            Installed = false;
            FileVersionHigh = FileVersionLow = 0;
        }

        public static void Install(string CabFileName, string ProductName, string PathToInstall, bool SupportPnP, uint ModulesToInstall, ref uint RebootNeeded)
        {
            // Always throws, where the real library installs the driver from the cab file and sets
            // RebootNeeded when a restart is required; here RebootNeeded stays unchanged.
            throw new ECBFSError("The driver cannot be installed: " + CabFileName + " holds no driver");
        }

        public static void Initialize(string ProductName) { Refuse(); }

        public bool ParallelProcessingAllowed { get; set; }
        public bool SerializeCallbacks { get; set; }
        public int SectorSize { get; set; } = 512;

        /// <summary>
        /// Each of these throws the licence error, where the real ones create the storage, mount it
        /// and add or remove mount points.
        /// </summary>
        public void CreateStorage() { Refuse(); }
        public void MountMedia(int Timeout) { Refuse(); }
        public void AddMountingPoint(string MountingPoint) { Refuse(); }
        public void DeleteMountingPoint(int Index) { Refuse(); }

        public CbFsMountEvent OnMount;
        public CbFsUnmountEvent OnUnmount;
        public CbFsStorageEjectedEvent OnStorageEjected;
        public CbFsGetVolumeSizeEvent OnGetVolumeSize;
        public CbFsGetVolumeLabelEvent OnGetVolumeLabel;
        public CbFsSetVolumeLabelEvent OnSetVolumeLabel;
        public CbFsGetVolumeIdEvent OnGetVolumeId;
        public CbFsCreateFileEvent OnCreateFile;
        public CbFsOpenFileEvent OnOpenFile;
        public CbFsCloseFileEvent OnCloseFile;
        public CbFsGetFileInfoEvent OnGetFileInfo;
        public CbFsEnumerateDirectoryEvent OnEnumerateDirectory;
        public CbFsCloseDirectoryEnumerationEvent OnCloseDirectoryEnumeration;
        public CbFsCloseNamedStreamsEnumerationEvent OnCloseNamedStreamsEnumeration;
        public CbFsSetAllocationSizeEvent OnSetAllocationSize;
        public CbFsSetEndOfFileEvent OnSetEndOfFile;
        public CbFsSetFileAttributesEvent OnSetFileAttributes;
        public CbFsCanFileBeDeletedEvent OnCanFileBeDeleted;
        public CbFsDeleteFileEvent OnDeleteFile;
        public CbFsRenameOrMoveFileEvent OnRenameOrMoveFile;
        public CbFsReadFileEvent OnReadFile;
        public CbFsWriteFileEvent OnWriteFile;
        public CbFsIsDirectoryEmptyEvent OnIsDirectoryEmpty;
    }
}
