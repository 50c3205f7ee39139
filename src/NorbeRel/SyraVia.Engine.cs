using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NorbeRel
{
	/// <summary>
	/// Provides accessibility to the operating system interfaces
	/// of Skin Crafter.  
	/// </summary>

	public partial class SyraVia
	{

		// this is a reference only and is not threaded
		// developers need to lock this prior to calling from 
		// other threads.  It is the developers responsibility
		// to lock properly here, Skin Crafter is not doing it for
		// you.
		private unsafe CSCSkin3* scSkin;

		// decoration modes, see SetDecorationMode
		public const int SC_STANDARD = 0;
		public const int SC_CURVING = 1;
		public const int SC_SMALL_CURVING = 2;
		public const int SC_BOTTOM_CURVING = 3;
		public const int SC_SHADOW = 4;
		public const int SC_BIG_SHADOW = 5;
		public const int SC_GOOD_SHADOW = 6;
		public const int SC_FIXED_SHADOW = 7;
		public const int SC_SPEEDY = 8;

		// window types, see DecorateAs
		public const int SC_AW_TYPE_NOCLIENT = 0;
		public const int SC_AW_TYPE_DIALOG = 1;
		public const int SC_AW_TYPE_MENU = 2;
		public const int SC_AW_TYPE_RDIALOG = 3;
		public const int SC_AW_TYPE_RBOX = 4;
		public const int SC_AW_TYPE_RWINDOW = 5;
		public const int SC_AW_TYPE_BOX = 6;
		public const int SC_AW_TYPE_WINDOW = 7;

		// color types, see BeginHSL
		public const int SC_LAYER_COLOR = 0;
		public const int SC_BK_COLOR = 1;
		public const int SC_BKGR_COLOR = 2;
		public const int SC_ADD_COLOR = 3;


	 	/// <summary>
		/// Sets the format of decorating (non-client area).
		/// </summary>
		/// <param name="mode">decoration mode</param>
		/// <remarks>
		///			Use one of the following types :
		///	<list type="explicit">
		///	<item><c>SC_STANDARD</c> - standard decoration (can cutoff submenu's)</item>
		///	<item><c>SC_CURVING</c> - curving decoration</item>
		///	<item><c>SC_SMALL_CURVING</c> - decoration with smaller curvings</item>
		///	<item><c>SC_BOTTOM_CURVING</c> - decoration with curvings at the bottom</item>
		///	<item><c>SC_SHADOW</c> - decoration with shadow (default)</item>
		///	<item><c>SC_BIG_SHADOW</c> - decoration with bigger shadow</item>
		///	<item><c>SC_GOOD_SHADOW</c> - decoration with better shadow</item>
		///	<item><c>SC_FIXED_SHADOW</c> - decoration with fixed shadow</item>
		///	<item><c>SC_SPEEDY</c> - standard decoration, but left edged window will not be decorated</item>
		///	</list>
		///	 The two most popular types of decorating for WindowsXP are :<br/>
		///	<code>
		///		SyraVia sc = new SyraVia();
		///		sc.SetDecorationMode(SyraVia.SC_STANDARD);
		///		<i>or</i>
		///		sc.SetDecorationMode(SyraVia.SC_SHADOW);
		///	</code>
		///	</remarks>
		/// <returns>success code</returns>
		public unsafe int SetDecorationMode(int mode)
		{
		    // The mode value goes to the native call unchecked. Range checking, if any, happens on
		    // the native side.
		    return Module.SetDecorationMode(scSkin, mode);
		}


		/// <summary>
		/// Applies all decoration changes.
		/// </summary>
		/// <returns>success code</returns>
		/// <remarks>
		/// Call this method before sending changes to the decorator.
		/// </remarks>
		public unsafe int ApplySkin()
		{
			return Module.ApplySkin(scSkin);
		}


		/// <summary>
		/// Removes the Skin Crafter skin from the target.
		/// </summary>
		/// <returns>success code</returns>
		/// <remarks>
		/// Changes made to the skin are not removed by this call.
		/// </remarks>
		public unsafe int RemoveSkin()
		{
			return Module.RemoveSkin(scSkin);
		}

		/// <summary>
		/// Apply current skinstyle to the window (+childrens)
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <returns>success code</returns>
		public unsafe int UpdateWindow(int hWnd)
		{
			// Window handles are taken as a 32-bit int throughout this class and passed through
			// unchanged.
			return Module.UpdateWindow(scSkin, hWnd);
		}

		/// <summary>
		/// Skins a skin element.
		/// </summary>
		/// <param name="nID">element id (button, background, checkbox, etc...)</param>
		/// <returns>success code</returns>
		/// <remarks>
		///		For available IDs, see <code>resourceObjects.h</code>.
		///		This function can't apply a skinstyle to child window.
		///		(use <code>SyraVia.IncludeWnd</code> instead)
		/// </remarks>
		public unsafe int UpdateControl(int nID)
		{
			return Module.UpdateControl(scSkin, nID);
		}

		/// <summary>
		/// adds a separate thread for hooking
		/// </summary>
		/// <returns>success code</returns>
		public unsafe int AddAdditionalThread()
		{
			// Pairs with DeleteAdditionalThread, which calls the matching native function on the
			// same object.
			return Module.AddAdditionalThread(scSkin);
		}

		/// <summary>
		/// deletes thread, created by <see cref="AddAdditionalThread"/>
		/// </summary>
		/// <returns>success code</returns>
		public unsafe int DeleteAdditionalThread()
		{
			return Module.DeleteAdditionalThread(scSkin);
		}
	


		/// <summary>
		/// Decorates window as another window.
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <param name="type">window type to be decorated as</param>
		/// <returns>success code</returns>
		/// <remarks>
		///	<list type="explicit">
		///	<item><c>SC_AW_TYPE_NOCLIENT</c> - window without client area </item>
		///	<item><c>SC_AW_TYPE_DIALOG</c> - standard dialog with client (previous window states is saved) </item>
		///	<item><c>SC_AW_TYPE_MENU</c> - popup menu </item>
		///	<item><c>SC_AW_TYPE_RDIALOG</c> - previous window states and client area is removed </item>
		///	<item><c>SC_AW_TYPE_RBOX -</c> previous window states is removed </item>
		///	<item><c>SC_AW_TYPE_RWINDOW -</c> previous window states and maximize/minimize/close buttons is removed </item>
		///	<item><c>SC_AW_TYPE_BOX -</c> previous window states is saved </item>
		///	<item><c>SC_AW_TYPE_WINDOW -</c> window with maximize/restore/minimize/close buttons (previous window states is saved) <i>(default)</i></item>
		///	</list>
		/// </remarks>
		public unsafe int DecorateAs(int hWnd, int type)
		{
			// The type value is passed through unchecked, as with SetDecorationMode.
			return Module.DecorateAs(scSkin, hWnd, type);
		}

		/// <summary>
		/// Excludes specified window from skinning.
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <param name="withchildren">bool</param>
		/// <returns>success code</returns>
		/// <remarks>
		///		If <paramref name="withchildren"/> is <c>true</c> this is true for all child windows.  
		///	If any child windows is not to be skinned, call this function separately.
		///	</remarks>
		public unsafe int ExcludeWnd(int hWnd, [MarshalAs(UnmanagedType.U1)] bool withchildren)
		{
			// The bool is sent as the integer 1 or 0, never any other value. The U1 marshalling
			// attribute on the parameter describes a one-byte bool for callers that marshal this
			// method.
			return Module.ExcludeWnd(scSkin, hWnd, withchildren ? 1 : 0);
		}

		/// <summary>
		/// Excludes all windows, created by thread with <paramref name="threadId"/>
		/// </summary>
		/// <param name="threadId">id of the thread to exclude</param>
		/// <param name="withchildren">all childwindows exclusion</param>
		/// <returns>success code</returns>
		public unsafe int ExcludeThreadWindows(int threadId, [MarshalAs(UnmanagedType.U1)] bool withchildren)
		{
			// Same 1/0 mapping as ExcludeWnd. The first argument is a thread id, not a window
			// handle.
			return Module.ExcludeThreadWindows(scSkin, threadId, withchildren ? 1 : 0);
		}

		/// <summary>
		/// Includes specified window for skinning.
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <param name="withchildren">bool</param>
		/// <returns>success code</returns>
		/// <remarks>
		///		See also <see cref="ExcludeWnd"/> for detailed explanation.
		///		Use <code>SyraVia.ApplySkin()</code> after finishing modifications.
		/// </remarks>
		public unsafe int IncludeWnd(int hWnd, [MarshalAs(UnmanagedType.U1)] bool withchildren)
		{
			// Same 1/0 mapping as ExcludeWnd. Per the remarks, ApplySkin is called after the
			// inclusion changes are finished.
			return Module.IncludeWnd(scSkin, hWnd, withchildren ? 1 : 0); 
		}

		/// <summary>
		/// Includes all window, that was created by thread <paramref name="threadId"/>
		/// </summary>
		/// <param name="threadId">thread id</param>
		/// <param name="withchildren">all windows inlcusion</param>
		/// <returns>success code</returns>
		public unsafe int IncludeThreadWindows(int threadId, [MarshalAs(UnmanagedType.U1)] bool withchildren)
		{
			// Same 1/0 mapping as ExcludeWnd, applied to every window of the given thread.
			return Module.IncludeThreadWindows(scSkin, threadId, withchildren ? 1 : 0); 
		}

	/// <summary>
		/// Decorates window (non-client area). Client area has to be decorated manually.
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <returns>success code</returns>
		public unsafe int DoDecorate(int hWnd)
		{
			int result = Module.DoDecorate(scSkin, hWnd);
			// A decorated .NET form reports its removed controls to the engine's control manager.
			Form form = Control.FromHandle(new IntPtr(hWnd)) as Form;
			if (form != null && !SCWndToSCNWMap.ContainsKey(hWnd))
			{
				SCNativeWindow window = new SCNativeWindow();
				window.AssignHandle(form.Handle);
				SCWndToSCNWMap[hWnd] = window;
				form.ControlRemoved += new ControlEventHandler(SCNativeWindow.SCControlRemoved);
				form.Resize += new EventHandler(SCNativeWindow.SCResize);
			}
			return result;
		}

		/// <summary>
		/// Excludes window from decoration. Client area can be decorated only manually.
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <returns>success code</returns>
		public unsafe int DoNotDecorate(int hWnd)
		{
			return Module.DoNotDecorate(scSkin, hWnd); 
		}

		/// <summary>
		///  Deinitializes any decoration (resets any window)
		/// </summary>
		/// <returns>success code</returns>
		/// <delphi>SC_Remove</delphi>
		public unsafe int DeInitDecoration()
		{
			return Module.DeInitDecoration(scSkin);
		}

	  /// <summary>
		///  Initializes DecoratorCore
		/// </summary>
		/// <param name="mode">does not matter, use <c>false</c></param>
		/// <returns>success code</returns>
		/// <delphi>SC_Init </delphi>
		/// <remarks>
		///	<list type="explicit">
		///		<item><c>init(false, false);</c></item>
		///	</list>
		///	</remarks>

		public unsafe int InitDecoration([MarshalAs(UnmanagedType.U1)] bool mode)
		{
		    // The bool is sent as 1 or 0.
		    return Module.InitDecoration(scSkin, mode ? 1 : 0);
		}


	/// <summary>
		/// Skins dialog/control window (or window without nc area)
		/// </summary>
		/// <param name="hModule">current module (returned by <c>GetModuleHandle(NULL)</c>)</param>
		/// <param name="hrsrcResInfo">resource id (returned by <c>FindResource</c>)</param>
		/// <returns>success code</returns>
		public unsafe int LoadSkinFromResource(int hModule, int hrsrcResInfo)
		{
			// Both handles are passed as 32-bit ints exactly as the caller supplies them.
			return Module.LoadSkinFromResource(scSkin, hModule, hrsrcResInfo);
		}

		/// <summary>
		///   Removes additional skinstyle generated by <see cref="ApplyAddedSkin"/>.
		/// </summary>
		/// <param name="sID">skin id, generated by <see cref="ApplyAddedSkin"/></param>
		public unsafe int RemoveAddedSkin(short sID)
		{
			// Skin ids are 16-bit here and in DeleteAddedSkin and ApplyAddedSkin, so the same
			// short value identifies one skin across all three calls.
			return Module.RemoveAddedSkin(scSkin, sID);
		}

		/// <summary>
		/// Deletes skin, generated by <see cref="ApplyAddedSkin"/>
		/// </summary>
		public unsafe int DeleteAddedSkin(short sID)
		{
			return Module.DeleteAddedSkin(scSkin, sID);
		}

	
		/// <summary>
		/// Applies additional skinstyle to window
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <param name="sID">skin id, generated by <see cref="ApplyAddedSkin"/></param>
		/// <returns>success code</returns>
		public unsafe int ApplyAddedSkin(int hWnd, short sID)
		{
			return Module.ApplyAddedSkin(scSkin, hWnd, sID);
		}

		/// <summary>
		/// Clears any skins (for all or specified windows)
		/// </summary>
		/// <returns>success code</returns>
		public unsafe int ClearSkin()
		{
			return Module.ClearSkin(scSkin);
		}

		/// <summary>
		/// Clears skin from window. (see <see cref="ExcludeWnd"/>)
		/// </summary>
		/// <param name="hWnd">window/dialog/control handler</param>
		/// <param name="withchildren">with all childwindows exclusion</param>
		/// <returns>success code</returns>
		public unsafe int ClearWnd(int hWnd, [MarshalAs(UnmanagedType.U1)] bool withchildren)
		{
			// Same 1/0 mapping for the children flag as ExcludeWnd.
			return Module.ClearWnd(scSkin, hWnd, withchildren ? 1 : 0);
		}
	
		/// <summary>
		/// Begins color hui, saturation, lightness, opacity creation for some skin element
		/// </summary>
		/// <param name="type">color type</param>
		/// <param name="hslID">hsl id, generated by next <see cref="ModifyHSL"/></param>
		/// <returns>success code</returns>
		/// <remarks>
		///	<list type="explicit">
		///	<item><c>SC_LAYER_COLOR</c> - control foreground color</item>
		///	<item><c>SC_BK_COLOR</c> - control background color</item>
		///	<item><c>SC_BKGR_COLOR</c> - cliet area color</item>
		///	<item><c>SC_ADD_COLOR</c> - masked ares and elements</item>
		///	</list>
		///	</remarks>
		public unsafe int BeginHSL(int type, int hslID)
		{
			// The hslID given here is the id that ModifyHSL and EndHSL use to refer to the same
			// change set.
			return Module.BeginHSL(scSkin, type, hslID);
		}

		/// <summary>
		/// Applies changes generated by <see cref="BeginHSL"/>
		/// </summary>
		/// <param name="hslID">hsl id, generated by <see cref="BeginHSL"/></param>
		/// <param name="hue">hui, 0..359.999999 degrees</param>
		/// <param name="saturation">saturation, 0..1000.0 percents</param>
		/// <param name="lightness">lightness, 0..1000.0 percents</param>
		/// <param name="opacity">opacity, 0..1000.0 percents</param>
		/// <returns>success code</returns>
		public unsafe int ModifyHSL(int hslID, double hue, double saturation, double lightness, 
							double opacity)
		{
			// The four doubles are forwarded unchanged. The ranges stated in the doc comment are
			// not enforced in this wrapper.
			return Module.ModifyHSL(scSkin, hslID, hue, saturation, lightness, 
							opacity);
		}

		/// <summary>
		/// Stops or resumes applying hsl-changes defined by <paramref name="hslID"/>
		/// </summary>
		/// <param name="hslID">hsl id, generated by <see cref="BeginHSL"/></param>
		/// <returns>sucess code</returns>
		public unsafe int EndHSL(int hslID)
		{
			// Uses the same hslID that was passed to BeginHSL.
			return Module.EndHSL(scSkin, hslID);
		}

		/// <summary>
		/// <c>DllMain</c> using <c>_DllMainCRTStartup</c>
		/// </summary>
		/// <delphi>FreeAllLibraries</delphi>
		/// <remarks>
		/// this is the opposite of <c>FreeAllLibraries</c> described in Delphi Manual.
		/// </remarks>
		public static int Init()
		{
			// Zero means the initialisation call returned normally. Any managed exception it
			// raises is swallowed and reported as 1, so callers must check the return value
			// instead of catching.
			int returningValue = 0;
			try
			{
				Module.__crt_dll_initialize();
			}
			catch (System.Exception)
			{
        // The exception itself is discarded here, so its type and message are lost to the caller.
        returningValue = 1;
			}
			return returningValue;
		}


		/// <summary>
		/// <c>DllMain</c> using <c>_DllMainCRTStartup</c>
		/// </summary>
		/// <delphi>InitAllLibraries</delphi>
		/// <remarks> 
		/// this is the opposite of <c>InitAllLibraries</c> described in Delphi Manual.
		/// </remarks>
		public static int Terminate()
		{
			// Same contract as Init: zero on a normal return, 1 if any managed exception was
			// raised, and the exception is never rethrown.
			int returningValue = 0;
			try
			{
				Module.__crt_dll_terminate();
			}
			catch (System.Exception)
			{
        returningValue = 1;
			}
			return returningValue;
		}

		/// <summary>
		/// Registers the licence keys.
		/// </summary>
		/// <returns>success code</returns>
		public unsafe int InitLicenKeys(string regName, string company, string email, string licenKey)
		{
			fixed (char* name = regName, firm = company, mail = email, key = licenKey)
			{
				return Module.SkinMethod29(scSkin, (ushort*)name, (ushort*)firm, (ushort*)mail, (ushort*)key);
			}
		}

		/// <summary>
		/// Loads a skin from a *.skf file.
		/// </summary>
		/// <param name="file">skin file path</param>
		/// <returns>success code</returns>
		public unsafe int LoadSkinFromFile(string file)
		{
			fixed (char* path = file)
			{
				return Module.LoadSkinFromFile(scSkin, (ushort*)path);
			}
		}

		/// <summary>
		///   Skin Crafter About dialog.
		/// </summary>
		public unsafe int AboutSyraVia()
		{
			return Module.About(scSkin);
		}
		}


}
