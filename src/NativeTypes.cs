using System;
using System.Runtime.InteropServices;

// The native types that Module and the wrappers pass to the engine: opaque where only pointers
// travel, the Win32 layout where fields or sizes are read.

/// <summary>
/// The engine instance: the engine keeps its state behind this pointer.
/// </summary>
internal unsafe struct CSCSkin3
{
    private void* state;
}

internal struct CSCControlsManager
{
}

internal struct CListOfCtrlManagers
{
}

public struct HWND__
{
}

internal struct HDC__
{
}

internal struct HFONT__
{
}

internal struct _TREEITEM
{
}

internal struct _SYSTEMTIME
{
}

internal struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}

internal unsafe struct tagLOGFONTW
{
    public int lfHeight;
    public int lfWidth;
    public int lfEscapement;
    public int lfOrientation;
    public int lfWeight;
    public byte lfItalic;
    public byte lfUnderline;
    public byte lfStrikeOut;
    public byte lfCharSet;
    public byte lfOutPrecision;
    public byte lfClipPrecision;
    public byte lfQuality;
    public byte lfPitchAndFamily;
    public fixed ushort lfFaceName[32];
}

internal unsafe struct _RTL_CRITICAL_SECTION
{
    public void* DebugInfo;
    public int LockCount;
    public int RecursionCount;
    public void* OwningThread;
    public void* LockSemaphore;
    public UIntPtr SpinCount;
}

namespace ATL
{
    internal struct IAtlStringMgr
    {
    }

    internal struct CComCriticalSection
    {
        public _RTL_CRITICAL_SECTION m_sec;
    }
}
