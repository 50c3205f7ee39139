/*
 * Connects a native window-skinning engine to Windows Forms. It declares the engine's entry points
 * and C runtime helpers, and implements the query callbacks that tell the engine how managed
 * controls look. __crt_dll_initialize runs the engine's process-attach path and then registers
 * four callbacks, whose delegates are held in static fields. Most M* helpers turn a native handle
 * into its managed Control with Control.FromHandle, cast it to the expected control type, and
 * report a property as an int or a 0x00BBGGRR colour; they return a default when no managed
 * control owns the handle. The heap helpers keep a pointer in the first slot of a caller's buffer,
 * and ThrowHResult turns failure codes into engine-side exceptions.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Windows.Forms;

/// <summary>
/// Holds only static members, so all of its state is the constants and the callback delegate fields
/// declared below.
/// </summary>
internal class Module
{
    /// <summary>
    /// The native skin engine library; here the stand-in built from stubs/skinengine.c.
    /// </summary>
    private const string Engine = "SyraViaEngine";

    /// <summary>
    /// ThrowHResult sends this code to AfxThrowMemoryException, and InitializeCriticalSectionSafe
    /// returns it when the caught code is StatusNoMemory. The value is above int.MaxValue as a
    /// literal, which is why it is wrapped in unchecked.
    /// </summary>
    private const int EOutOfMemory = unchecked((int)0x8007000E);
    /// <summary>
    /// InitializeCriticalSectionSafe returns this for every caught failure except StatusNoMemory.
    /// </summary>
    private const int EFail = unchecked((int)0x80004005);
    /// <summary>
    /// Compared with Marshal.GetExceptionCode() inside InitializeCriticalSectionSafe's catch block.
    /// </summary>
    private const int StatusNoMemory = unchecked((int)0xC0000017);
    /// <summary>
    /// MGetLVItemColor sends this message to read the list view's background colour, which is its
    /// default result.
    /// </summary>
    private const uint LvmGetBkColor = 0x1000;
    /// <summary>
    /// The system-colour index that MGetLVItemColor passes to GetSysColor to get its default
    /// foreground.
    /// </summary>
    private const int ColorWindowText = 8;

    /// <summary>
    /// malloc and free back AllocateHeap and FreeHeap; the block address lives in the first pointer
    /// slot of the caller's buffer, not in a return value.
    /// </summary>
    [DllImport("libc")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint size);
    [DllImport("libc")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* memory);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* target, int value);
    /// <summary>
    /// ThrowHResult calls this for every code it receives, including out-of-memory once
    /// AfxThrowMemoryException has been called.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AfxThrowOleException(int hr);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AfxThrowMemoryException();
    /// <summary>
    /// Reached only through InitializeCriticalSectionSafe, which casts a CComCriticalSection
    /// pointer to this parameter type.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort* wcscpy(ushort* destination, ushort* source);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SysFreeString(ushort* bstr);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* memory);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void NativeCleanup(void* memory);
    /// <summary>
    /// Called with reason 1 by __crt_dll_initialize and reason 0 by __crt_dll_terminate; the module
    /// and reserved pointers are always null.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* module, uint reason, void* reserved);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();
    /// <summary>
    /// The engine operations from here on take the CSCSkin3 object pointer as the first argument,
    /// and most pass window handles as plain 32-bit ints.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InitEngine(CSCSkin3* skin, int flags);
    /// <summary>
    /// The engine's own allocator, which is separate from the malloc used by AllocateHeap.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetDecorationMode(CSCSkin3* skin, int mode);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ApplySkin(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RemoveSkin(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int UpdateWindow(CSCSkin3* skin, int hWnd);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int UpdateControl(CSCSkin3* skin, int nID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AddAdditionalThread(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteAdditionalThread(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DecorateAs(CSCSkin3* skin, int hWnd, int type);
    /// <summary>
    /// withChildren is an int flag here and in the Include, ExcludeThread and ClearWnd imports.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ExcludeWnd(CSCSkin3* skin, int hWnd, int withChildren);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ExcludeThreadWindows(CSCSkin3* skin, int threadId, int withChildren);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IncludeWnd(CSCSkin3* skin, int hWnd, int withChildren);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IncludeThreadWindows(CSCSkin3* skin, int threadId, int withChildren);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DoDecorate(CSCSkin3* skin, int hWnd);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DoNotDecorate(CSCSkin3* skin, int hWnd);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeInitDecoration(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InitDecoration(CSCSkin3* skin, int mode);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int LoadSkinFromResource(CSCSkin3* skin, int hModule, int hrsrcResInfo);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod19(CSCSkin3* skin, int value1, int value2);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RemoveAddedSkin(CSCSkin3* skin, short sID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteAddedSkin(CSCSkin3* skin, short sID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ApplyAddedSkin(CSCSkin3* skin, int hWnd, short sID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ClearSkin(CSCSkin3* skin);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ClearWnd(CSCSkin3* skin, int hWnd, int withChildren);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int BeginHSL(CSCSkin3* skin, int type, int hslID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ModifyHSL(CSCSkin3* skin, int hslID, double hue, double saturation, double lightness, double opacity);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int EndHSL(CSCSkin3* skin, int hslID);
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int About(CSCSkin3* skin);
    /// <summary>
    /// MGetLVItemColor uses this, with ColorWindowText, as the default foreground colour.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetSysColor(int index);
    /// <summary>
    /// MGetLVItemColor uses this with LvmGetBkColor and zero wParam and lParam.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SendMessageA(HWND__* hwnd, uint message, uint wParam, int lParam);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SystemTimeToVariantTime(_SYSTEMTIME* systemTime, double* variantTime);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ATL.IAtlStringMgr* AfxGetStringManager();
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod29(CSCSkin3* skin, ushort* text1, ushort* text2, ushort* text3, ushort* text4);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort* SysAllocString(ushort* source);
    /// <summary>
    /// file is a pointer to a UTF-16 path; ushort stands for a 16-bit character throughout these
    /// imports.
    /// </summary>
    [DllImport(Engine)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int LoadSkinFromFile(CSCSkin3* skin, ushort* file);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod31(CSCSkin3* skin, ushort* text, ushort** result1, ushort** result2, ushort** result3, ushort** result4);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod32(CSCSkin3* skin, int value1, ushort* text, int value2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod33(CSCSkin3* skin, ushort* text, short value1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod34(CSCSkin3* skin, int value1, ushort* text);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod35(CSCSkin3* skin, int value1, short value2, ushort* text);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod36(CSCSkin3* skin, int value1, short value2, ushort* text, int value3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod37(CSCSkin3* skin, ushort* text, int value1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod38(CSCSkin3* skin, ushort* text, int value1, int value2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod39(CSCSkin3* skin, short value1, ushort* text, int value2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod40(CSCSkin3* skin, short value1, ushort* text, int value2, int value3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SkinMethod41(CSCSkin3* skin, ushort* text, int value1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* NativeAllocate(uint size);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* ConstructWideString(void* target, ushort* source);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* ConstructAnsiString(void* target, ATL.IAtlStringMgr* stringManager);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyWideString(void* target);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* GetAnsiStringBuffer(void* source);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strcmp(sbyte* first, sbyte* second);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strnicmp(sbyte* first, sbyte* second, uint count);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* text);

    /// <summary>
    /// Read by the gl_SkfManager property each time it is accessed.
    /// </summary>
    [DllImport(Engine)]
    public static extern unsafe void* GetSkfManager();
    /// <summary>
    /// Picks the control manager kept for the given thread id from the list.
    /// </summary>
    [DllImport(Engine)]
    public static extern unsafe CSCControlsManager* GetControlsManager(CListOfCtrlManagers* list, uint threadId);
    [DllImport(Engine)]
    public static extern unsafe int RemoveControl(CSCControlsManager* manager, int hwnd);

    /// <summary>
    /// The engine's skin manager; its per-thread control managers are listed at offset 4.
    /// </summary>
    public static unsafe void* gl_SkfManager
    {
        // Nothing is cached, so every read asks the engine again.
        get { return GetSkfManager(); }
    }

    /// <summary>
    /// WindowQuery gets a yes/no int for one handle, and MenuQuery also writes a count through its
    /// second argument; these match MIsDotNetControl, MIsWindowFrame, MIsMenu and
    /// isMenuRightToLeft.
    /// </summary>
    private unsafe delegate int WindowQuery(HWND__* hwnd);
    private unsafe delegate int MenuQuery(HWND__* hwnd, int* cnt);

    // The window callbacks that the engine calls on the windows it decorates; the fields keep
    // the delegates alive while the engine holds their function pointers.
    private static readonly unsafe WindowQuery IsDotNetControlQuery = MIsDotNetControl;
    private static readonly unsafe WindowQuery IsWindowFrameQuery = MIsWindowFrame;
    private static readonly unsafe WindowQuery IsMenuQuery = MIsMenu;
    private static readonly unsafe MenuQuery IsMenuRightToLeftQuery = isMenuRightToLeft;

    /// <summary>
    /// The delegates are marshalled as unmanaged function pointers. A delegate passed only as an
    /// argument could be collected while the engine still calls it, so the arguments come from the
    /// static readonly fields above.
    /// </summary>
    [DllImport(Engine)]
    private static extern void SetWindowCallbacks(WindowQuery isDotNetControl, WindowQuery isWindowFrame, WindowQuery isMenu, MenuQuery isMenuRightToLeft);

    /// <summary>
    /// DllMain through _DllMainCRTStartup: process attach. The window callbacks are handed to
    /// the engine here.
    /// </summary>
    public static unsafe void __crt_dll_initialize()
    {
        // Runs the engine's attach path before the callbacks are handed over, so the engine is
        // started before it receives them.
        _DllMainCRTStartup(null, 1, null);
        SetWindowCallbacks(IsDotNetControlQuery, IsWindowFrameQuery, IsMenuQuery, IsMenuRightToLeftQuery);
    }

    /// <summary>
    /// DllMain through _DllMainCRTStartup: process detach.
    /// </summary>
    public static unsafe void __crt_dll_terminate()
    {
        // Only the detach path runs here; the callback delegates stay referenced by the static
        // fields.
        _DllMainCRTStartup(null, 0, null);
    }

    /// <summary>
    /// The Running Object Table, here the Visual Studio stand-in's.
    /// </summary>
    public static int GetRunningObjectTable(int reserved, ref IRunningObjectTable rot)
    {
        // Every caller gets the same shared table; returning 0 reports success in HRESULT terms.
        rot = VisualStudioStandIn.RunningObjectTable.Shared;
        return 0;
    }

    public static int CreateBindCtx(int reserved, ref IBindCtx bindCtx)
    {
        // Each call creates a new bind context, so callers do not share bind state.
        bindCtx = new VisualStudioStandIn.BindCtx();
        return 0;
    }

    /// <summary>
    /// Does not test for success, so any code passed in, even 0, ends at AfxThrowOleException.
    /// Out-of-memory is offered to AfxThrowMemoryException first; if that call returns, the OLE
    /// path still runs with the same code.
    /// </summary>
    public static void ThrowHResult(int hr)
    {
        if (hr == EOutOfMemory)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    /// <summary>
    /// Turns a failure during critical-section setup into an HRESULT instead of letting it
    /// propagate: 0 on success, EOutOfMemory or EFail on failure.
    /// </summary>
    public static unsafe int InitializeCriticalSectionSafe(ATL.CComCriticalSection* section)
    {
        int hr = 0;
        try
        {
            InitializeCriticalSection((_RTL_CRITICAL_SECTION*)section);
        }
        catch
        {
            // GetExceptionCode reads the code of the exception now being handled. StatusNoMemory
            // maps to EOutOfMemory, and any other code maps to EFail.
            if (Marshal.GetExceptionCode() != StatusNoMemory)
            {
                hr = EFail;
            }
            else
            {
                hr = EOutOfMemory;
            }
        }
        return hr;
    }

    /// <summary>
    /// The buffer's first four bytes hold a data pointer. When that pointer equals the buffer
    /// address plus 4, the data sits inline right after the pointer and nothing is freed. For
    /// example, a buffer at 0x1000 holding 0x1004 is left alone, while one holding any other
    /// address goes to FreeHeap.
    /// </summary>
    public static unsafe void FreeBuffer(void* buffer)
    {
        if (*(int*)buffer != (int)buffer + 4)
        {
            FreeHeap(buffer);
        }
    }

    /// <summary>
    /// Frees the block whose address is stored in the buffer's first slot, not the buffer itself,
    /// and does not clear that slot afterwards.
    /// </summary>
    public static unsafe void FreeHeap(void* buffer)
    {
        free(*(void**)buffer);
    }

    /// <summary>
    /// Stores the new block's address in the buffer's first slot, the one FreeBuffer and FreeHeap
    /// read. A null result from malloc goes to ThrowHResult(EOutOfMemory) before the store.
    /// </summary>
    public static unsafe void AllocateHeap(void* buffer, uint nBytes)
    {
        sbyte* memory = (sbyte*)malloc(nBytes);
        if (memory == null)
        {
            ThrowHResult(EOutOfMemory);
        }
        *(void**)buffer = memory;
    }

    /// <summary>
    /// Returns null when no managed control owns hwnd. The hard cast throws InvalidCastException if
    /// the owner is not a TreeView.
    /// </summary>
    public static unsafe TreeNode MGetTreeItem(HWND__* hwnd, _TREEITEM* hItem)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hwnd));
        if (control != null)
        {
            TreeView treeView = (TreeView)control;
            return TreeNode.FromHandle(treeView, new IntPtr((void*)hItem));
        }
        return null;
    }

    public static unsafe int MGetTreeItemInfo(HWND__* hwnd, _TREEITEM* hItem, uint* pBackColor, uint* pForeColor, HFONT__** phFont)
    {
        // Both colours start at 0xFF000000 and the font at null before the node check, so the
        // outputs are set even when 0 is returned. A colour keeps 0xFF000000 only when the node's
        // colour is Color.Empty.
        TreeNode node = MGetTreeItem(hwnd, hItem);
        *pBackColor = 0xFF000000;
        *pForeColor = 0xFF000000;
        *phFont = null;
        if (node == null)
        {
            return 0;
        }

        // Font.ToHfont makes a new GDI font handle on every call, and nothing here deletes it, so
        // the handle is left with whoever reads phFont.
        Font font = node.NodeFont;
        if (font != null)
        {
            IntPtr hFont = font.ToHfont();
            *phFont = (HFONT__*)hFont.ToPointer();
        }

        Color backColor = node.BackColor;
        if (backColor != Color.Empty)
        {
            // Keeps the low 24 bits of the ARGB value and swaps red and blue to get 0x00BBGGRR.
            // For example, R=0x12, G=0x34, B=0x56 gives rgb 0x123456; green stays at 0x3400, blue
            // moves to 0x560000 and red to 0x12, so the result is 0x563412.
            int rgb = backColor.ToArgb() & 0xFFFFFF;
            *pBackColor = (uint)((rgb & 0xFF00) | ((rgb & 0xFF) << 16) | (rgb >> 16));
        }

        Color foreColor = node.ForeColor;
        if (foreColor != Color.Empty)
        {
            int rgb = foreColor.ToArgb() & 0xFFFFFF;
            *pForeColor = (uint)((rgb & 0xFF00) | ((rgb & 0xFF) << 16) | (rgb >> 16));
        }
        return 1;
    }

    /// <summary>
    /// Returns 0 and leaves cnt unwritten when there is no managed control or no MainMenu.
    /// Otherwise it writes the top-level item count and returns 1 for any RightToLeft other than
    /// No, so Inherit also yields 1. The hard cast throws for a managed control that is not a Form.
    /// </summary>
    public static unsafe int isMenuRightToLeft(HWND__* hwnd, int* cnt)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hwnd));
        if (control == null)
        {
            return 0;
        }
        Form form = (Form)control;
        if (form == null)
        {
            return 0;
        }
        MainMenu menu = form.Menu;
        if (menu == null)
        {
            return 0;
        }
        *cnt = menu.MenuItems.Count;
        return form.Menu.RightToLeft == RightToLeft.No ? 0 : 1;
    }

    /// <summary>
    /// If HSBwnd belongs to a managed control, it is treated as a VScrollBar, and setting Value
    /// throws if nNewPos is outside Minimum..Maximum. Otherwise the form's auto-scroll position is
    /// moved instead.
    /// </summary>
    public static unsafe void MSetVScrollBarPos(HWND__* HSBwnd, HWND__* hFormWnd, int nNewPos)
    {
        Control scrollBar = Control.FromHandle(new IntPtr((void*)HSBwnd));
        if (scrollBar != null)
        {
            ((VScrollBar)scrollBar).Value = nNewPos;
            return;
        }

        // A null from FromHandle passes through the cast, so an unmanaged form handle does
        // nothing. A managed control that is not a ScrollableControl throws.
        ScrollableControl scrollable = (ScrollableControl)Control.FromHandle(new IntPtr((void*)hFormWnd));
        if (scrollable != null)
        {
            // AutoScrollPosition reads back negative offsets but its setter takes positive ones.
            // The kept X is negated so it does not jump: a form scrolled 30 pixels right reads X =
            // -30 and is written back as 30.
            Point position = scrollable.AutoScrollPosition;
            position.Y = nNewPos;
            if (position.X < 0)
            {
                position.X = -position.X;
            }
            scrollable.AutoScrollPosition = position;
        }
    }

    /// <summary>
    /// The horizontal twin of MSetVScrollBarPos: it sets HScrollBar.Value, or else the form's X
    /// scroll while keeping Y.
    /// </summary>
    public static unsafe void MSetHScrollBarPos(HWND__* HSBwnd, HWND__* hFormWnd, int nNewPos)
    {
        Control scrollBar = Control.FromHandle(new IntPtr((void*)HSBwnd));
        if (scrollBar != null)
        {
            ((HScrollBar)scrollBar).Value = nNewPos;
            return;
        }

        ScrollableControl scrollable = (ScrollableControl)Control.FromHandle(new IntPtr((void*)hFormWnd));
        if (scrollable != null)
        {
            Point position = scrollable.AutoScrollPosition;
            position.X = nNewPos;
            if (position.Y < 0)
            {
                // The same sign flip as the vertical case, applied to the Y offset that is kept.
                position.Y = -position.Y;
            }
            scrollable.AutoScrollPosition = position;
        }
    }

    /// <summary>
    /// Paints the PictureBox image into the engine's device context. It returns 1 after drawing,
    /// and 0 when the handle has no managed PictureBox or the box has no image.
    /// </summary>
    public static unsafe int MDrawPictureBoxImage(HWND__* hWnd, HDC__* hDC)
    {
        PictureBox pictureBox = (PictureBox)Control.FromHandle(new IntPtr((void*)hWnd));
        if (pictureBox == null)
        {
            return 0;
        }
        Image image = pictureBox.Image;
        if (image == null)
        {
            return 0;
        }

        // The using block disposes the Graphics wrapper after drawing.
        using (Graphics graphics = Graphics.FromHdc(new IntPtr((void*)hDC)))
        {
            Rectangle source = new Rectangle(0, 0, image.Width, image.Height);
            Rectangle destination;
            switch (pictureBox.SizeMode)
            {
                // Fills the whole client area. A 50x40 image in a 200x100 client is drawn into
                // 0,0,200,100.
                case PictureBoxSizeMode.StretchImage:
                    destination = new Rectangle();
                    destination.Location = new Point(0, 0);
                    destination.Size = new Size(pictureBox.ClientSize.Width, pictureBox.ClientSize.Height);
                    break;
                // Shifts the image by half the spare space on each axis. A 50x40 image in a
                // 200x100 client moves by (75,30); a larger image gives a negative offset and is
                // cropped equally on both sides.
                case PictureBoxSizeMode.CenterImage:
                    destination = source;
                    destination.Offset((pictureBox.ClientSize.Width - source.Width) / 2, (pictureBox.ClientSize.Height - source.Height) / 2);
                    break;
                // Every other size mode, Zoom and AutoSize included, draws the image at its own
                // size at the top-left corner.
                default:
                    destination = source;
                    break;
            }
            graphics.DrawImage(image, destination, source, GraphicsUnit.Pixel);
        }
        return 1;
    }

    /// <summary>
    /// Maps Unchecked, Checked and Indeterminate to 0, 1 and 2. A missing managed control also
    /// reads as 0.
    /// </summary>
    public static unsafe int MGetCheckBoxState(HWND__* hCheckBoxWnd)
    {
        CheckBox checkBox = (CheckBox)Control.FromHandle(new IntPtr((void*)hCheckBoxWnd));
        if (checkBox == null)
        {
            return 0;
        }
        switch (checkBox.CheckState)
        {
            case CheckState.Unchecked:
                return 0;
            case CheckState.Checked:
                return 1;
            case CheckState.Indeterminate:
                return 2;
            default:
                return 0;
        }
    }

    /// <summary>
    /// bCheckBox picks whether the handle is cast to CheckBox or to RadioButton. The result is the
    /// ContentAlignment value as an int, for example 16 for MiddleLeft, and 0, which is not a
    /// ContentAlignment member, when there is no managed control.
    /// </summary>
    public static unsafe int GetButtonCheckAlign(HWND__* HBtnWnd, int bCheckBox)
    {
        if (bCheckBox != 0)
        {
            CheckBox checkBox = (CheckBox)Control.FromHandle(new IntPtr((void*)HBtnWnd));
            if (checkBox == null)
            {
                return 0;
            }
            return (int)checkBox.CheckAlign;
        }

        RadioButton radioButton = (RadioButton)Control.FromHandle(new IntPtr((void*)HBtnWnd));
        if (radioButton != null)
        {
            return (int)radioButton.CheckAlign;
        }
        return 0;
    }

    public static unsafe int MDrawLabelImage(HWND__* HStaticWnd, HDC__* hDC, tagRECT* lpRect)
    {
        Label label = (Label)Control.FromHandle(new IntPtr((void*)HStaticWnd));
        if (label == null)
        {
            return 0;
        }
        Image image = label.Image;
        if (image == null)
        {
            return 0;
        }

        // lpRect is read as four ints: left, top, right and bottom. For example, (10,5,60,25)
        // gives a destination of 10,5 with size 50x20.
        int* rect = (int*)lpRect;
        int left = rect[0];
        int top = rect[1];
        Rectangle destination = new Rectangle(left, top, rect[2] - left, rect[3] - top);
        Graphics graphics = Graphics.FromHdc(new IntPtr((void*)hDC));
        // The source rectangle is taken from the image origin with the same size as the
        // destination, so the image is drawn unscaled and cropped to the rectangle.
        graphics.DrawImage(image, destination, 0, 0, rect[2] - rect[0], rect[3] - rect[1], GraphicsUnit.Pixel);
        graphics.Dispose();
        return 1;
    }

    /// <summary>
    /// Works like MDrawLabelImage, but casts to ButtonBase, so Button, CheckBox and RadioButton
    /// handles are all accepted.
    /// </summary>
    public static unsafe int MDrawButtonImage(HWND__* HBtnWnd, HDC__* hDC, tagRECT* lpRect)
    {
        ButtonBase button = (ButtonBase)Control.FromHandle(new IntPtr((void*)HBtnWnd));
        if (button == null)
        {
            return 0;
        }
        Image image = button.Image;
        if (image == null)
        {
            return 0;
        }

        // The same left/top/right/bottom reading and unscaled, cropped draw as in MDrawLabelImage.
        int* rect = (int*)lpRect;
        int left = rect[0];
        int top = rect[1];
        Rectangle destination = new Rectangle(left, top, rect[2] - left, rect[3] - top);
        Graphics graphics = Graphics.FromHdc(new IntPtr((void*)hDC));
        graphics.DrawImage(image, destination, 0, 0, rect[2] - rect[0], rect[3] - rect[1], GraphicsUnit.Pixel);
        graphics.Dispose();
        return 1;
    }

    public static unsafe uint MGetLVItemColor(HWND__* hWndLV, int iItem, int iSubItem, int bForeColor)
    {
        // The defaults are the list view's background, or the system window-text colour when
        // bForeColor is set. They are returned when there is no managed ListView, iItem is not
        // below the item count, or iSubItem is not below the sub-item count.
        uint result = (uint)SendMessageA(hWndLV, LvmGetBkColor, 0u, 0);
        if (bForeColor != 0)
        {
            result = GetSysColor(ColorWindowText);
        }

        ListView listView = (ListView)Control.FromHandle(new IntPtr((void*)hWndLV));
        if (listView != null && iItem < listView.Items.Count)
        {
            Color color;
            // iSubItem 0 is the item itself, so that case reads ListViewItem colours directly.
            if (iSubItem != 0)
            {
                if (iSubItem < listView.Items[iItem].SubItems.Count)
                {
                    if (bForeColor != 0)
                    {
                        color = listView.Items[iItem].SubItems[iSubItem].ForeColor;
                    }
                    else
                    {
                        color = listView.Items[iItem].SubItems[iSubItem].BackColor;
                    }
                    // Packs the colour as 0x00BBGGRR: R=0x12, G=0x34, B=0x56 gives ((0x56<<8 |
                    // 0x34)<<8) | 0x12 = 0x563412, the same layout MGetTreeItemInfo produces.
                    result = ((uint)color.B << 8 | color.G) << 8 | color.R;
                }
            }
            else
            {
                if (bForeColor != 0)
                {
                    color = listView.Items[iItem].ForeColor;
                }
                else
                {
                    color = listView.Items[iItem].BackColor;
                }
                result = ((uint)color.B << 8 | color.G) << 8 | color.R;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns 1 when the list view or item cannot be found, so the default is to style sub-items
    /// like their item.
    /// </summary>
    public static unsafe int MLVUseItemStyleForSubitems(HWND__* hWndLV, int iItem)
    {
        ListView listView = (ListView)Control.FromHandle(new IntPtr((void*)hWndLV));
        if (listView != null && iItem < listView.Items.Count)
        {
            return listView.Items[iItem].UseItemStyleForSubItems ? 1 : 0;
        }
        return 1;
    }

    /// <summary>
    /// Font.ToLogFont fills the managed structure, the face name is then set from Font.Name, and
    /// plf is passed to GetLogFontW. A return of 0 leaves plf untouched.
    /// </summary>
    public static unsafe int MGetLVItemLogFont(HWND__* hwnd, tagLOGFONTW* plf, int iItem)
    {
        ListView listView = (ListView)Control.FromHandle(new IntPtr((void*)hwnd));
        if (listView != null && iItem < listView.Items.Count)
        {
            SCLOGFONT logFont = new SCLOGFONT(true);
            listView.Items[iItem].Font.ToLogFont(logFont);
            logFont.lfFaceName = listView.Items[iItem].Font.Name;
            logFont.GetLogFontW(plf);
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 only for a check box drawn with Appearance.Button; the hard cast throws for other
    /// managed controls.
    /// </summary>
    public static unsafe int MIsCheckButtonLike(HWND__* hWndCheck)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hWndCheck));
        if (control == null)
        {
            return 0;
        }
        return ((CheckBox)control).Appearance == Appearance.Button ? 1 : 0;
    }

    /// <summary>
    /// Does the same test for radio buttons drawn as push buttons.
    /// </summary>
    public static unsafe int MIsRadioButtonLike(HWND__* hWndRadio)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hWndRadio));
        if (control == null)
        {
            return 0;
        }
        return ((RadioButton)control).Appearance == Appearance.Button ? 1 : 0;
    }

    /// <summary>
    /// Uses as instead of a hard cast, so a non-Form control gives 0 rather than throwing.
    /// Registered with the engine as the isMenu callback.
    /// </summary>
    public static unsafe int MIsMenu(HWND__* hwnd)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hwnd));
        if (control != null)
        {
            Form form = control as Form;
            if (form != null && form.Menu != null)
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// HorizontalAlignment declares Left=0, Right=1, Center=2, but this returns 0, 1 and 2 for
    /// Left, Center and Right, so Right and Center trade values. Returns 0 when panels are hidden
    /// or empty.
    /// </summary>
    public static unsafe uint MGetStatusBarItemAlignment(HWND__* Hwnd, int nIndex)
    {
        Control control = Control.FromHandle(new IntPtr((void*)Hwnd));
        if (control != null)
        {
            StatusBar statusBar = control as StatusBar;
            if (statusBar != null && statusBar.ShowPanels && statusBar.Panels.Count != 0)
            {
                StatusBarPanel panel = statusBar.Panels[nIndex];
                if (panel != null)
                {
                    switch (panel.Alignment)
                    {
                        case HorizontalAlignment.Left:
                            return 0u;
                        case HorizontalAlignment.Right:
                            return 2u;
                        case HorizontalAlignment.Center:
                            return 1u;
                    }
                }
            }
        }
        return 0u;
    }

    /// <summary>
    /// Returns 1 whenever a managed Control in this process owns the handle; this is the engine's
    /// isDotNetControl callback.
    /// </summary>
    public static unsafe int MIsDotNetControl(HWND__* Hwnd)
    {
        return (Control.FromHandle(new IntPtr((void*)Hwnd)) == null) ? 0 : 1;
    }

    /// <summary>
    /// Returns 1 for a Form with any border style except None; non-Form controls and unmanaged
    /// windows give 0.
    /// </summary>
    public static unsafe int MIsWindowFrame(HWND__* hwnd)
    {
        Control control = Control.FromHandle(new IntPtr((void*)hwnd));
        if (control != null)
        {
            Form form = control as Form;
            if (form != null && form.FormBorderStyle != FormBorderStyle.None)
            {
                return 1;
            }
        }
        return 0;
    }

    public static unsafe int MGetCLBItemCheckState(HWND__* hWnd, int iItem)
    {
        int state = 0;
        CheckedListBox checkedListBox = (CheckedListBox)Control.FromHandle(new IntPtr((void*)hWnd));
        if (checkedListBox != null)
        {
            // iItem must be a valid index, because GetItemCheckState throws otherwise. Unchecked
            // items and missing controls both give 0.
            CheckState checkState = checkedListBox.GetItemCheckState(iItem);
            if (checkState == CheckState.Checked)
            {
                state = 1;
            }
            else if (checkState == CheckState.Indeterminate)
            {
                state = 2;
            }
        }
        return state;
    }
}
