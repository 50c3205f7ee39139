using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.ComponentModel;
using System;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace SCEnvDTE
{
	/// <summary>
	/// Base for the late-bound wrappers: holds a COM object and the reflection Type used to reach
	/// its members, so the component never links against the EnvDTE assemblies at compile time.
	/// </summary>
	public  class AssemblyWrapper
	{
		protected object m_pObject;
		protected System.Type m_Type;
	

		public AssemblyWrapper(object pObj, string AssemblyName, string TypeName)
		{
			m_pObject = pObj;

			Assembly	dteAsm; 
			// Assembly.Load throws if the named strong-named assembly cannot be resolved, so
			// constructing any wrapper fails where that assembly is absent.
			dteAsm = System.Reflection.Assembly.Load(AssemblyName) ;
			m_Type = dteAsm.GetType(TypeName); 
		}

		public object GetObject()
		{
			return m_pObject;
		}

		public void SetObject(object obj)
		{
			m_pObject = obj;
		}

		/// <summary>
		/// This hides object.GetType with no override; callers typed as AssemblyWrapper get the
		/// wrapped interface type, callers typed as object get the runtime type.
		/// </summary>
		public System.Type GetType()
		{
			return 	m_Type;
		}

		public void SetType(System.Type type)
		{
			m_Type = type;
		}

	}

	public class SCProperty : AssemblyWrapper
	{
		public SCProperty(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.Property")
		{
		}

		public object GetValue()
		{
			PropertyInfo pPropInfo;
			// GetProperty returns null when the name is missing, and the following GetValue then
			// throws a NullReferenceException.
			pPropInfo = m_Type.GetProperty("Value");
			return pPropInfo.GetValue(m_pObject, null);
		}

		public string GetName()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("Name");
			return (string)pPropInfo.GetValue(m_pObject, null);
		}
	}

	public class SCProperties : AssemblyWrapper
	{
		public SCProperties(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.Properties")
		{
		}

		public SCProperty Item(object pObj)
		{
			MethodInfo pMethodInfo;
			// GetMethod throws AmbiguousMatchException if the type exposes more than one overload
			// named Item.
			pMethodInfo = m_Type.GetMethod("Item");
			object[] Args = new object[1];
			Args[0] = pObj;
		    // The result is wrapped even when Invoke returns null, so a bad index surfaces only on
		    // the next call through the wrapper.
		    return new SCProperty(pMethodInfo.Invoke(m_pObject, Args));
		}
	}

	public class SCConfiguration : AssemblyWrapper
	{
		public SCConfiguration(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.Configuration")
		{
		}

		public SCProperties GetProperties()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("Properties");
			return new SCProperties(pPropInfo.GetValue(m_pObject, null));
		}
	}
	
	
	public class SCConfigurationManager : AssemblyWrapper
	{
		public SCConfigurationManager(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.ConfigurationManager")
		{
		}

		public SCConfiguration GetActiveConfiguration()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("ActiveConfiguration");
			return new SCConfiguration(pPropInfo.GetValue(m_pObject, null));
		}
	}

	public class SCProject : AssemblyWrapper
	{

		public SCProject(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.Project")
		{
		}

		public SCConfigurationManager GetConfigurationManager()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("ConfigurationManager");
			return new SCConfigurationManager(pPropInfo.GetValue(m_pObject, null));
		}
		
		public string GetFullName()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("FullName");
			return (string)pPropInfo.GetValue(m_pObject, null);
		}
	}

	public class SCProjects : AssemblyWrapper
	{
		public SCProjects(object pObj) : base(pObj, "EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE.Projects")
		{
		}

		public SCProject Item(object pObj)
		{
			MethodInfo pMethodInfo;
			pMethodInfo = m_Type.GetMethod("Item");
			object[] Args = new object[1];
			Args[0] = pObj;
		    return new SCProject(pMethodInfo.Invoke(m_pObject, Args));
		}

	}

	public class SCSolutionBuild : AssemblyWrapper
	{
			
		public SCSolutionBuild(object pObj) : base(pObj, "EnvDTE80, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE80.SolutionBuild2")
		{

		}

		public object[] GetStartupProjects()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("StartupProjects");
			// The cast assumes the property yields an object array; any other shape throws
			// InvalidCastException.
			return (object[])pPropInfo.GetValue(m_pObject, null);
		}
	}

	public class SCSolution : AssemblyWrapper
	{
		public SCSolution(object pObj) : base(pObj, "EnvDTE80, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE80.Solution2")
		{
		}

		public SCSolutionBuild GetSolutionBuild()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("SolutionBuild");
			return new SCSolutionBuild(pPropInfo.GetValue(m_pObject, null));
		}

		public SCProjects GetProjects()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("Projects");
			return new SCProjects(pPropInfo.GetValue(m_pObject, null));
		}
	}

	public class SCDTE : AssemblyWrapper
	{
		public SCDTE(object pObj) : base(pObj, "EnvDTE80, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "EnvDTE80.DTE2")
		{
		}

		public SCSolution GetSolution()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("Solution");
			return new SCSolution(pPropInfo.GetValue(m_pObject, null));
		}
	}


}

namespace NorbeRel
{
	public class SkinFileNameEditor : FileNameEditor
	{
		public SkinFileNameEditor()
		{
		}
	
		protected override void InitializeDialog(OpenFileDialog openFile)
		{
			openFile.Filter = "SyraVia file (*.skf)|*.skf||";
			openFile.Title = "Open SyraVia file";
		}
	}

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

        /// <summary>
        /// Static and shared by every instance and thread; Hashtable allows many readers but only
        /// one writer at a time.
        /// </summary>
        public static readonly Hashtable SCWndToSCNWMap = new Hashtable();

        unsafe public SyraVia()
        {
			bool flag = false;

			try
			{
				// Allocated with the native allocator rather than the managed heap, so the garbage
				// collector neither moves nor frees it.
				scSkin = (CSCSkin3*)Module.@new((uint)sizeof(CSCSkin3));
				Module.SkinMethod01((CSCSkin3*)scSkin,1);
				InitComponent();

				flag = true;
			}
			finally
			{
				// If allocation, the engine init or InitComponent throws, the half-built component is
				// disposed before the exception leaves the constructor.
				if (flag == false)
				{
					this.Dispose(true);
				}
			}
        }

        /// <summary>
        /// Runs when the application exits, so decoration is torn down while the native engine is
        /// still allocated.
        /// </summary>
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
                Application.ApplicationExit += new EventHandler(this.OnApplicationExit);
            }
        }

        /// <summary>
        /// Order matters: licence keys are set first, then decoration, and only then is a skin
        /// loaded and applied.
        /// </summary>
        public void InitSCComponent()
        {
            InitLicenKeys(m_reg_name, m_company, m_email, m_licenkey);
            InitDecoration(m_bInitDecoration);

            string strSkinFile = m_skinFile;
            if (strSkinFile != null)
            {
                // A relative name resolves against the executable folder; "x.skf" becomes
                // StartupPath + "\x.skf".
                if (Path.IsPathRooted(strSkinFile) == false)
                {
                    strSkinFile = Application.StartupPath + "\\" + m_skinFile;
                }
                LoadSkinFromFile(strSkinFile);
                ApplySkin();
            }
        }

        /// <summary>
        /// The strStkinFile argument is ignored; only the current skin is reapplied, and the result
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
		/// Searches the Running Object Table for a development environment object registered with
		/// this process id, so only the instance hosting this process matches.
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
			if (Module.GetRunningObjectTable2(0, ref rot_object) == 0)
			{
				rot_object.EnumRunning(out rot_moniker);
				if (rot_moniker != null)
				{
					// Only the first 100 running-object entries are read; any beyond that are
					// never checked.
					rot_monikers = new IMoniker[100];
					rot_moniker.Next(100, rot_monikers, IntPtr.Zero);

					Module.CreateBindCtx2(0, ref bctx);

					string VisualStudioDTE80Prefix = "VisualStudio.DTE.8.0";
					string VisualStudioDTE90Prefix = "VisualStudio.DTE.9.0";
					string processid = ":" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

					for (i = 0; i < 100; i++)
					{
						// A null slot marks the end of the entries Next filled in.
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
			// When nothing is found the result is a boxed 0, not null, so callers must check the
			// type before use.
			return 0;
		}
	}
}
