// Stand-in for the host program's module base and logger (Core.Lib.BaseClass): a module gets its
// name from its [Module] attribute and the host's services from the container.
using System;
using Core.Lib.Interface;
using Core.Modules.WindowManager;
using Core.Utils;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Core.Lib.BaseClass
{
    public abstract class ModuleBase
    {
        protected Localization _mpLocalization;
        protected readonly DriveNavigation _mpDriveNavigation;
        protected readonly ModuleServer _mpServer;
        protected readonly Logger _mpLogger = Logger.Instance;

        protected ModuleBase(IUnityContainer container)
        {
            Container = container;
            _mpLocalization = container.Resolve<Localization>();
            _mpDriveNavigation = container.Resolve<DriveNavigation>();
            _mpServer = container.Resolve<ModuleServer>();
            Server = container.Resolve<IServer>();
            Repository = container.Resolve<IRepository>();
            WindowMetaData = container.Resolve<WindowManagerViewModel>();
            DriveAccessibilityService = container.Resolve<DriveAccessibilityService>();
            UserInterfaceDrivesServices = container.Resolve<UserInterfaceDrivesServices>();
        }

        public string ModuleName => ((ModuleAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ModuleAttribute)))?.ModuleName;

        protected IUnityContainer Container { get; }

        protected IServer Server { get; }

        protected IRepository Repository { get; }

        protected WindowManagerViewModel WindowMetaData { get; }

        protected DriveAccessibilityService DriveAccessibilityService { get; }

        protected UserInterfaceDrivesServices UserInterfaceDrivesServices { get; }

        public abstract void Initialize();
    }

    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        public void Error(Type source, string message)
        {
            Error(source.Name + ": " + message);
        }

        public void Error(string messageId, Type source, string method)
        {
            Error(source.Name + "." + method + ": " + messageId);
        }
    }
}
