// Stand-in for Visual Studio, the host program that is not rebuilt here, and for the Windows
// Running Object Table and bind context that Linux lacks. A development environment registers
// its DTE object in the table under a display name; GetCurrentDTE enumerates, names and fetches
// what is registered. The DTE answers only the EnvDTE members that the SCEnvDTE wrappers read.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioStandIn
{
    /// <summary>
    /// An automation object that implements the EnvDTE interfaces given to it and answers from its
    /// own members: property getters by name, Item(index) by the index's text.
    /// </summary>
    public class AutomationObject : RealProxy, IRemotingTypeInfo
    {
        private readonly Dictionary<string, object> members = new Dictionary<string, object>();
        private readonly Type[] types;

        /// <summary>
        /// Only members added with Set answer, and any other property or method throws
        /// NotImplementedException, whereas a real DTE object answers its whole interface.
        /// </summary>
        public AutomationObject(params Type[] types) : base(types[0])
        {
            this.types = types;
        }

        public string TypeName
        {
            get { return types[0].FullName; }
            set { throw new NotSupportedException(); }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            foreach (Type type in types)
            {
                if (fromType.IsAssignableFrom(type))
                {
                    return true;
                }
            }
            return false;
        }

        public AutomationObject Set(string name, object value)
        {
            AutomationObject automation = value as AutomationObject;
            members[name] = automation != null ? automation.GetTransparentProxy() : value;
            return this;
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            string name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            if (call.ArgCount > 0)
            {
                name += "(" + call.GetArg(0) + ")";
            }
            object value;
            if (!members.TryGetValue(name, out value))
            {
                return new ReturnMessage(new NotImplementedException(name), call);
            }
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    public static class VisualStudio
    {
        /// <summary>
        /// Starts a development environment of the given version (8 or 9) for a process: one
        /// solution whose startup project is the given project, with an active configuration
        /// holding the given properties. Its DTE is registered as "!VisualStudio.DTE.N.0:pid";
        /// the registration's cookie is returned.
        /// </summary>
        public static int Start(int version, int processId, string projectName, string projectFullName, IDictionary<string, object> configurationProperties)
        {
            AutomationObject properties = new AutomationObject(typeof(EnvDTE.Properties));
            foreach (KeyValuePair<string, object> pair in configurationProperties)
            {
                properties.Set("Item(" + pair.Key + ")", new AutomationObject(typeof(EnvDTE.Property)).Set("Name", pair.Key).Set("Value", pair.Value));
            }
            AutomationObject configuration = new AutomationObject(typeof(EnvDTE.Configuration)).Set("Properties", properties);
            AutomationObject manager = new AutomationObject(typeof(EnvDTE.ConfigurationManager)).Set("ActiveConfiguration", configuration);
            AutomationObject project = new AutomationObject(typeof(EnvDTE.Project)).Set("FullName", projectFullName).Set("ConfigurationManager", manager);
            AutomationObject projects = new AutomationObject(typeof(EnvDTE.Projects)).Set("Item(1)", project).Set("Item(" + projectName + ")", project);
            AutomationObject build = new AutomationObject(typeof(EnvDTE80.SolutionBuild2), typeof(EnvDTE.SolutionBuild)).Set("StartupProjects", new object[] { projectName });
            AutomationObject solution = new AutomationObject(typeof(EnvDTE80.Solution2), typeof(EnvDTE.Solution)).Set("SolutionBuild", build).Set("Projects", projects);
            object dte = new AutomationObject(typeof(EnvDTE80.DTE2)).Set("Solution", solution).GetTransparentProxy();
            return RunningObjectTable.Shared.Register(0, dte, new ItemMoniker("!VisualStudio.DTE." + version + ".0:" + processId));
        }
    }

    public class RunningObjectTable : IRunningObjectTable
    {
        public static readonly RunningObjectTable Shared = new RunningObjectTable();

        private readonly SortedDictionary<int, KeyValuePair<IMoniker, object>> entries = new SortedDictionary<int, KeyValuePair<IMoniker, object>>();
        private int lastCookie;

        /// <summary>
        /// grfFlags is ignored and cookies simply count up from 1, whereas the Windows table
        /// honours flags such as keeping the registered object alive.
        /// </summary>
        public int Register(int grfFlags, object punkObject, IMoniker pmkObjectName)
        {
            entries.Add(++lastCookie, new KeyValuePair<IMoniker, object>(pmkObjectName, punkObject));
            return lastCookie;
        }

        public void Revoke(int dwRegister)
        {
            entries.Remove(dwRegister);
        }

        /// <summary>
        /// IsRunning, NoteChangeTime and GetTimeOfLastChange throw NotImplementedException, while
        /// the Windows table answers them.
        /// </summary>
        public int IsRunning(IMoniker pmkObjectName) { throw new NotImplementedException(); }

        /// <summary>
        /// Entries are matched by display-name text only, while the Windows table compares monikers
        /// through their comparison data.
        /// </summary>
        public int GetObject(IMoniker pmkObjectName, out object ppunkObject)
        {
            ppunkObject = null;
            string name = ItemMoniker.NameOf(pmkObjectName);
            foreach (KeyValuePair<IMoniker, object> entry in entries.Values)
            {
                if (ItemMoniker.NameOf(entry.Key) == name)
                {
                    ppunkObject = entry.Value;
                    return 0;
                }
            }
            return unchecked((int)0x800401E3); // MK_E_UNAVAILABLE
        }

        public void NoteChangeTime(int dwRegister, ref FILETIME pfiletime) { throw new NotImplementedException(); }

        public int GetTimeOfLastChange(IMoniker pmkObjectName, out FILETIME pfiletime) { throw new NotImplementedException(); }

        public void EnumRunning(out IEnumMoniker ppenumMoniker)
        {
            List<IMoniker> monikers = new List<IMoniker>();
            foreach (KeyValuePair<IMoniker, object> entry in entries.Values)
            {
                monikers.Add(entry.Key);
            }
            ppenumMoniker = new MonikerEnumerator(monikers);
        }
    }

    public class MonikerEnumerator : IEnumMoniker
    {
        private readonly List<IMoniker> monikers;
        private int position;

        public MonikerEnumerator(List<IMoniker> monikers)
        {
            this.monikers = monikers;
        }

        public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched)
        {
            int fetched = 0;
            for (; fetched < celt && position < monikers.Count; fetched++)
            {
                rgelt[fetched] = monikers[position++];
            }
            if (pceltFetched != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.WriteInt32(pceltFetched, fetched);
            }
            return fetched == celt ? 0 : 1;
        }

        /// <summary>
        /// Skip, Reset and Clone throw NotImplementedException, where a COM moniker enumerator
        /// supports them, so only one forward pass with Next works.
        /// </summary>
        public int Skip(int celt) { throw new NotImplementedException(); }

        public void Reset() { throw new NotImplementedException(); }

        public void Clone(out IEnumMoniker ppenum) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// A moniker that names an object by its display name; only the naming is used here.
    /// </summary>
    public class ItemMoniker : IMoniker
    {
        private readonly string name;

        public ItemMoniker(string name)
        {
            this.name = name;
        }

        public static string NameOf(IMoniker moniker)
        {
            string displayName;
            moniker.GetDisplayName(null, null, out displayName);
            return displayName;
        }

        /// <summary>
        /// The bind context and left moniker are ignored, and the stored name is returned as is.
        /// </summary>
        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName)
        {
            ppszDisplayName = name;
        }

        /// <summary>
        /// Apart from GetDisplayName, every member throws NotImplementedException, unlike a system
        /// item moniker, which can compare and hash.
        /// </summary>
        public int IsEqual(IMoniker pmkOtherMoniker) { throw new NotImplementedException(); }

        public void GetClassID(out Guid pClassID) { throw new NotImplementedException(); }
        public int IsDirty() { throw new NotImplementedException(); }
        public void Load(IStream pStm) { throw new NotImplementedException(); }
        public void Save(IStream pStm, bool fClearDirty) { throw new NotImplementedException(); }
        public void GetSizeMax(out long pcbSize) { throw new NotImplementedException(); }
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) { throw new NotImplementedException(); }
        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) { throw new NotImplementedException(); }
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) { throw new NotImplementedException(); }
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) { throw new NotImplementedException(); }
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) { throw new NotImplementedException(); }
        public void Hash(out int pdwHash) { throw new NotImplementedException(); }
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) { throw new NotImplementedException(); }
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) { throw new NotImplementedException(); }
        public void Inverse(out IMoniker ppmk) { throw new NotImplementedException(); }
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) { throw new NotImplementedException(); }
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) { throw new NotImplementedException(); }
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) { throw new NotImplementedException(); }
        public int IsSystemMoniker(out int pdwMksys) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// A bind context; GetCurrentDTE only passes it on to the monikers, which need none.
    /// </summary>
    public class BindCtx : IBindCtx
    {
        /// <summary>
        /// Every member throws NotImplementedException, whereas a bind context from CreateBindCtx
        /// returns the running object table and keeps bind options and object parameters.
        /// </summary>
        public void GetRunningObjectTable(out IRunningObjectTable pprot) { throw new NotImplementedException(); }
        public void RegisterObjectBound(object punk) { throw new NotImplementedException(); }
        public void RevokeObjectBound(object punk) { throw new NotImplementedException(); }
        public void ReleaseBoundObjects() { throw new NotImplementedException(); }
        public void SetBindOptions(ref BIND_OPTS pbindopts) { throw new NotImplementedException(); }
        public void GetBindOptions(ref BIND_OPTS pbindopts) { throw new NotImplementedException(); }
        public void RegisterObjectParam(string pszKey, object punk) { throw new NotImplementedException(); }
        public void GetObjectParam(string pszKey, out object ppunk) { throw new NotImplementedException(); }
        public void EnumObjectParam(out IEnumString ppenum) { throw new NotImplementedException(); }
        public int RevokeObjectParam(string pszKey) { throw new NotImplementedException(); }
    }
}
