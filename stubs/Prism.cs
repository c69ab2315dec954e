// Stand-in for Prism 4's module attributes (Microsoft.Practices.Prism.Modularity), which no
// registry serves in this namespace: the host reads them to name and order its modules.
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }
}
