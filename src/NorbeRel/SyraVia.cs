/*
 * Wraps a native skinning engine in a designer component. The constructor allocates and
 * initializes the engine object and hooks application exit so that decoration is torn down then.
 * License data, a decoration flag and a skin file path are plain fields exposed as designer
 * properties. They take effect only when InitSCComponent runs, so it must be called after they are
 * set. GetCurrentDTE searches the running object table for a Visual Studio 8.0 or 9.0 automation
 * object registered for this process.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.ComponentModel;
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace NorbeRel
{
	[ToolboxBitmap(typeof(SyraVia))]
	public partial class SyraVia : Component
	{
        public string m_reg_name;
        public string m_company;
        public string m_email;
        public string m_licenkey;
        public string m_skinFile;
        public bool m_bInitDecoration;
        public bool m_bInitialized;

        public static readonly Hashtable SCWndToSCNWMap = new Hashtable();

        unsafe public SyraVia()
        {
			bool constructed = false;

			try
			{
				// The engine object is allocated natively at the size of CSCSkin3 and initialized
				// before InitComponent runs.
				scSkin = (CSCSkin3*)Module.@new((uint)sizeof(CSCSkin3));
				Module.InitEngine(scSkin,1);
				InitComponent();

				constructed = true;
			}
			finally
			{
				// If allocation, the engine init or InitComponent throws, the half-built component is
				// disposed before the exception leaves the constructor.
				if (constructed == false)
				{
					this.Dispose(true);
				}
			}
        }

        public void OnApplicationExit(object e, EventArgs m)
        {
            DeInitDecoration();
        }

        public void InitComponent()
        {
            m_reg_name = null;
            m_company = null;
            m_email = null;
            m_licenkey = null;
            m_bInitDecoration = true;
            m_skinFile = null;

            //
            // applicationexit
            //
            if (DesignMode == false)
            {
                // The static ApplicationExit event holds a reference to this component, which
                // keeps it reachable while subscribed.
                Application.ApplicationExit += new EventHandler(this.OnApplicationExit);
            }
        }

        public void InitSCComponent()
        {
            // License data is passed first, then the decoration flag, and only after that is a
            // skin loaded and applied.
            InitLicenKeys(m_reg_name, m_company, m_email, m_licenkey);
            InitDecoration(m_bInitDecoration);

            string strSkinFile = m_skinFile;
            if (strSkinFile != null)
            {
                if (Path.IsPathRooted(strSkinFile) == false)
                {
                    // A relative name such as skins\blue.skf becomes the startup directory, a
                    // backslash, then skins\blue.skf. A null SkinFile skips loading and applying
                    // entirely.
                    strSkinFile = Application.StartupPath + "\\" + m_skinFile;
                }
                LoadSkinFromFile(strSkinFile);
                ApplySkin();
            }
        }

        /// <summary>
        /// The strSkinFile argument is ignored; only the current skin is reapplied, and the result
        /// is always 0.
        /// </summary>
        public int ChengeSkinForComponent(string strSkinFile)
        {
            ApplySkin();
            return 0;
        }

        [DefaultValue("")]
        [Category("SyraVia License")]
        [Description("registration name")]
        public string RegName
        {
            get { return m_reg_name; }
            set { m_reg_name = value; }
        }

        [DefaultValue("")]
        [Category("SyraVia License")]
        [Description("company name")]
        public string Company
        {
            get { return m_company; }
            set { m_company = value; }
        }

        [DefaultValue("")]
        [Category("SyraVia License")]
        [Description("e-mail")]
        public string Email
        {
            get { return m_email; }
            set { m_email = value; }
        }

        [DefaultValue("")]
        [Category("SyraVia License")]
        [Description("license key")]
        public string LicenKey
        {
            get { return m_licenkey; }
            set { m_licenkey = value; }
        }

        [DefaultValue("")]
        [Category("SyraVia")]
        [Description("")]
        public bool InitializeDecoration
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bInitDecoration; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_bInitDecoration = value; }
        }

        [Editor("NorbeRel.SkinFileNameEditor", "System.Drawing.Design.UITypeEditor")]
        [Browsable(true)]
        [DefaultValue("")]
        [Category("SyraVia")]
        [Description("Select *.skf file")]
        public string SkinFile
        {
            get { return m_skinFile; }
            set { m_skinFile = value; }
        }

		/// <summary>
		/// Writes 8 or 9 through iVersion only when a match is found; otherwise iVersion is left
		/// untouched.
		/// </summary>
		unsafe public object GetCurrentDTE(int* iVersion)
		{
			int i;

			IMoniker[] rot_monikers;
			IRunningObjectTable rot_object = null;
			IEnumMoniker rot_moniker = null;
			IBindCtx bctx = null;

			string lpszDisplayName = null;
			object obj = null;

			// find DTE
			if (Module.GetRunningObjectTable(0, ref rot_object) == 0)
			{
				rot_object.EnumRunning(out rot_moniker);
				if (rot_moniker != null)
				{
					rot_monikers = new IMoniker[100];
					// A single Next call fetches at most 100 monikers, so running objects beyond
					// the first 100 are never inspected.
					rot_moniker.Next(100, rot_monikers, IntPtr.Zero);

					Module.CreateBindCtx(0, ref bctx);

					string VisualStudioDTE80Prefix = "VisualStudio.DTE.8.0";
					string VisualStudioDTE90Prefix = "VisualStudio.DTE.9.0";
					// For process id 1234 this is :1234, so a display name ending in :1234
					// matches.
					string processid = ":" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

					for (i = 0; i < 100; i++)
					{
						// Next fills the array from the start, so the first null slot marks the
						// end of the fetched monikers.
						if (rot_monikers[i] == null)
							break;

						rot_monikers[i].GetDisplayName(bctx, null, out lpszDisplayName);
						if (lpszDisplayName == null)
							continue;

						// Both prefix checks are plain substring matches; the display name must end
						// with processid, which carries a leading colon, so only the whole id after
						// the colon matches.
						if (lpszDisplayName.IndexOf(VisualStudioDTE80Prefix) != -1 && lpszDisplayName.EndsWith(processid))
						{
							rot_object.GetObject(rot_monikers[i], out obj);
							*iVersion = 8;
							return obj;
						}

						if (lpszDisplayName.IndexOf(VisualStudioDTE90Prefix) != -1 && lpszDisplayName.EndsWith(processid))
						{
							rot_object.GetObject(rot_monikers[i], out obj);
							*iVersion = 9;
							return obj;
						}
					}
				}
			}
			// With no match this returns a boxed int zero rather than null, so callers must test
			// the type.
			return 0;
		}
	}
}
