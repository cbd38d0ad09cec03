/*
 * Managed mirrors of the WinVerifyTrust WINTRUST_DATA and WINTRUST_FILE_INFO structures, with
 * enums holding only the constants used, plus an owner for unmanaged memory. A TrustFileInfo
 * holding the path and an optional subject GUID is built first, and TrustData copies it into an
 * HGlobal block referenced by UnionPointer. Disposing TrustData frees the copy's GUID block, its
 * string and then the union block. The copy shares the GUID pointer with the original, so
 * disposing both would free that block twice.
 */
using System;
using System.Runtime.InteropServices;

#region Native wrapper of WinTrust for VerifyFile

/// <summary>
///  Which allocator owns a NativeBuffer
/// </summary>
internal enum NativeBufferMode
{
    HGlobal,
    CoTaskMem
}

/// <summary>
///  WINTRUST_DATA dwUIChoice
/// </summary>
internal enum UiChoiceKind : uint
{
    NONE = 2
}

/// <summary>
///  WINTRUST_DATA fdwRevocationChecks
/// </summary>
internal enum RevocationChecksKind : uint
{
    NONE = 0
}

/// <summary>
///  WINTRUST_DATA dwUnionChoice
/// </summary>
internal enum UnionChoiceKind : uint
{
    FILE = 1
}

/// <summary>
///  WINTRUST_DATA dwStateAction
/// </summary>
internal enum StateActionKind : uint
{
    IGNORE = 0
}

/// <summary>
///  WINTRUST_DATA dwProvFlags
/// </summary>
[Flags]
internal enum TrustProviderFlags : uint
{
    SAFER_FLAG = 0x00000100,
    WTD_CACHE_ONLY_URL_RETRIEVAL = 0x00001000
}

/// <summary>
///  WINTRUST_DATA dwUIContext
/// </summary>
internal enum UiContextKind : uint
{
    Execute = 0
}

/// <summary>
///  Owner of an unmanaged memory block, released on dispose
/// </summary>
internal sealed class NativeBuffer : IDisposable
{
    private IntPtr pointer;
    private NativeBufferMode mode;

    internal NativeBuffer(IntPtr pointer, NativeBufferMode mode)
    {
        this.mode = mode;
        this.pointer = pointer;
    }

    ~NativeBuffer()
    {
        Dispose(false);
    }

    /// <summary>
    /// Frees with the allocator that matches mode, then zeroes the pointer, so a repeated Dispose
    /// or a later finalizer run does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (pointer != IntPtr.Zero)
        {
            if (mode == NativeBufferMode.HGlobal)
            {
                Marshal.FreeHGlobal(pointer);
            }

            if (mode == NativeBufferMode.CoTaskMem)
            {
                Marshal.FreeCoTaskMem(pointer);
            }

            pointer = IntPtr.Zero;
        }

        if (disposing)
        {
            GC.SuppressFinalize(this);
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Lets a buffer be passed wherever an IntPtr is expected; after disposal it yields
    /// IntPtr.Zero.
    /// </summary>
    public static implicit operator IntPtr(NativeBuffer buffer)
    {
        return buffer.pointer;
    }
}

/// <summary>
///  Structure to call WinVerifyTrust
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct TrustData : IDisposable
{
    public TrustData(TrustFileInfo fileInfo)
    {
        // cbStruct must equal the marshaled size, so the native API can tell which structure
        // layout it received.
        StructSize = (uint)Marshal.SizeOf(typeof(TrustData));

        PolicyCallbackData = IntPtr.Zero;
        SipClientData = IntPtr.Zero;
        UiChoice = UiChoiceKind.NONE;
        RevocationChecks = RevocationChecksKind.NONE;
        UnionChoice = UnionChoiceKind.FILE;
        // StructureToPtr makes a native copy of FilePath, which DestroyStructure in Dispose
        // releases; SubjectGuid is copied only as a pointer value.
        UnionPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustFileInfo)));
        Marshal.StructureToPtr(fileInfo, UnionPointer, false);
        StateAction = StateActionKind.IGNORE;
        StateData = IntPtr.Zero;
        urlReference = IntPtr.Zero;
        // Only SAFER_FLAG is set, with no revocation checks and no UI shown.
        ProviderFlags = TrustProviderFlags.SAFER_FLAG;
        UiContext = UiContextKind.Execute;
    }

    #region IDisposable Members

    public void Dispose()
    {
        if (UnionChoice == UnionChoiceKind.FILE)
        {
            // Reads the copy back to reach its SubjectGuid pointer, freeing that block before the
            // copied string is destroyed.
            TrustFileInfo info = Marshal.PtrToStructure<TrustFileInfo>(UnionPointer);
            info.Dispose();
            Marshal.DestroyStructure(UnionPointer, typeof(TrustFileInfo));
        }

        Marshal.FreeHGlobal(UnionPointer);
    }

    #endregion

    public uint StructSize;

    public IntPtr PolicyCallbackData;

    public IntPtr SipClientData;

    public UiChoiceKind UiChoice;

    public RevocationChecksKind RevocationChecks;

    public UnionChoiceKind UnionChoice;
    public IntPtr UnionPointer;

    public StateActionKind StateAction;
    public IntPtr StateData;
    /// <summary>
    /// Private but still marshaled; sequential layout needs every field present, in native order.
    /// </summary>
    private IntPtr urlReference;
    public TrustProviderFlags ProviderFlags;
    public UiContextKind UiContext;
} // TrustData

/// <summary>
///  Structure needed for WinVerifyTrust
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct TrustFileInfo : IDisposable
{
    public TrustFileInfo(string fileName, Guid subject)
    {
        StructSize = (uint)Marshal.SizeOf(typeof(TrustFileInfo));
        FilePath = fileName;

        // An empty GUID leaves SubjectGuid zero, so Dispose has nothing to free.
        if (subject != Guid.Empty)
        { 
            SubjectGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            Marshal.StructureToPtr(subject, SubjectGuid, true);
        }
        else
        {
            SubjectGuid = IntPtr.Zero;
        }

        Reserved = IntPtr.Zero;
    }

    #region IDisposable Members

    public void Dispose()
    {
        if (SubjectGuid != IntPtr.Zero)
        {
            Marshal.DestroyStructure(SubjectGuid, typeof(Guid));
            Marshal.FreeHGlobal(SubjectGuid);
        }
    }

    #endregion

    public UInt32 StructSize; // = sizeof(WINTRUST_FILE_INFO)

    /// <summary>
    /// With CharSet.Unicode, LPTStr marshals as a pointer to a wide native string.
    /// </summary>
    [MarshalAs(UnmanagedType.LPTStr)] 
    public string FilePath; // required, file name to be verified

    public IntPtr Reserved; // optional, open handle to FilePath

    public IntPtr SubjectGuid; // optional: fill if subject type is known
} // TrustFileInfo

#endregion
