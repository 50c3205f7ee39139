/*
 * Holds font attributes in a managed class laid out like the Win32 LOGFONT and copies them into a
 * native wide LOGFONT. It also wraps a native window whose disposal releases its handle:
 * Dispose(true) runs DestroySCNW, which calls DeinitSCNW and then ReleaseHandle. SCControlRemoved,
 * a static ControlRemoved-style handler, finds the controls manager of the calling thread and
 * removes the removed control's handle from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[StructLayout(LayoutKind.Sequential)]
internal class SCLOGFONT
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

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)] 
	public string lfFaceName;

	/// <summary>
	/// The argument is ignored; every numeric field starts at zero and the face name starts as 32
	/// spaces.
	/// </summary>
	public SCLOGFONT([MarshalAs(UnmanagedType.U1)] bool dummy)
	{
		this.lfHeight = 0;
		this.lfWidth = 0;
		this.lfEscapement = 0;
		this.lfOrientation = 0;
		this.lfWeight = 0;
		this.lfItalic = 0;
		this.lfUnderline = 0;
		this.lfStrikeOut = 0;
		this.lfCharSet = 0;
		this.lfOutPrecision = 0;
		this.lfClipPrecision = 0;
		this.lfQuality = 0;
		this.lfPitchAndFamily = 0;
		this.lfFaceName = new string(' ', 32);
	}

	/// <summary>
	/// Copies this font, face name included, into a native wide LOGFONT.
	/// </summary>
	unsafe public void GetLogFontW(tagLOGFONTW* plf)
	{
		plf->lfHeight = lfHeight;
		plf->lfWidth = lfWidth;
		plf->lfEscapement = lfEscapement;
		plf->lfOrientation = lfOrientation;
		plf->lfWeight = lfWeight;
		plf->lfItalic = lfItalic;
		plf->lfUnderline = lfUnderline;
		plf->lfStrikeOut = lfStrikeOut;
		plf->lfCharSet = lfCharSet;
		plf->lfOutPrecision = lfOutPrecision;
		plf->lfClipPrecision = lfClipPrecision;
		plf->lfQuality = lfQuality;
		plf->lfPitchAndFamily = lfPitchAndFamily;
		// Copying at most 31 characters keeps the last of the 32 slots zero, so the native name is
		// always terminated. A 40-character name keeps its first 31 characters, while Arial fills
		// slots 0 to 4 and the rest are zeroed.
		int length = Math.Min(lfFaceName.Length, 31);
		for (int i = 0; i < 32; i++)
		{
			plf->lfFaceName[i] = i < length ? lfFaceName[i] : '\0';
		}
	}
}

public class SCNativeWindow : NativeWindow, IDisposable
{
	unsafe protected HWND__* m_hWnd;
	protected Control m_pParent;

	public SCNativeWindow()
	{
	}

	private void DestroySCNW()
	{
		DeinitSCNW();
	}


	public void DeinitSCNW()
	{
		ReleaseHandle();
	}

	public static void SCResize(object sender, EventArgs e)
	{
	}

	unsafe public static void SCControlRemoved(object sender, ControlEventArgs e)
	{
		CSCControlsManager* ctrlMgr;
		ctrlMgr=Module.GetControlsManager((CListOfCtrlManagers *)((byte *)Module.gl_SkfManager+4), Module.GetCurrentThreadId());
        // A null control leaves the manager unchanged.
        if(e.Control != null)
        {
		    Module.RemoveControl(ctrlMgr, e.Control.Handle.ToInt32());
        }
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
	{
		// A false argument does nothing.
		if (bDisposing)
		{
			this.DestroySCNW();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
