/*
 * Walks the Visual Studio automation model by reflection, with no compile-time reference to
 * EnvDTE. Each wrapper keeps an automation object and a Type loaded by name from the version 8.0
 * EnvDTE or EnvDTE80 assembly. It reads one property or calls Item through that Type and wraps the
 * result in the next wrapper. A walk goes SCDTE, SCSolution, SCProjects (or SCSolutionBuild for
 * the startup project names), SCProject, SCConfigurationManager, SCConfiguration, SCProperties,
 * SCProperty, as DteTests does.
 */
using System.Reflection;

namespace SCEnvDTE
{
	public  class AssemblyWrapper
	{
		/// <summary>
		/// The wrapped automation object. Every member lookup is made on m_Type, not on this
		/// object's runtime type, so the object only has to implement that interface.
		/// </summary>
		protected object m_pObject;
		protected System.Type m_Type;
	

		public AssemblyWrapper(object pObj, string AssemblyName, string TypeName)
		{
			m_pObject = pObj;

			Assembly	dteAsm; 
			// Assembly.Load throws if the named assembly cannot be found, so every wrapper
			// constructor fails when that EnvDTE version cannot be resolved. GetType gives null
			// when the assembly has no such type.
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
		/// Hides object.GetType. Through an AssemblyWrapper or derived reference it gives the
		/// wrapped interface type, and through an object reference it gives the wrapper's own
		/// class.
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
			pPropInfo = m_Type.GetProperty("Value");
			return pPropInfo.GetValue(m_pObject, null);
		}

		public string GetName()
		{
			PropertyInfo pPropInfo;
			pPropInfo = m_Type.GetProperty("Name");
			// The value is cast, so a Name that is not a string throws InvalidCastException.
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
			// Item is invoked with the one index the caller passes: Item("OutputPath") looks a
			// property up by its name.
			pMethodInfo = m_Type.GetMethod("Item");
			object[] Args = new object[1];
			Args[0] = pObj;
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

		/// <summary>
		/// The index may be a position or a project name: DteTests uses both Item(1) and the
		/// startup project name.
		/// </summary>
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
			// StartupProjects comes back as object and is cast to object[]. In DteTests its first
			// entry is the project name, which is passed on to SCProjects.Item.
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
