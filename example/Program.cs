// The host's part, through the stand-ins in stubs/: two drives on channel 1, the host's
// translations, the module created and initialized as the host does it, a click on its
// navigation item for drive 1/1 and an engine status request as the AP editor sends it.
using System;
using System.Linq;
using Core.Lib.Interface;
using Core.Modules.WindowManager;
using Core.Utils;
using Dravevio.NextGenAP.ComposerModule.Pro;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.Tools.Common.Messaging;
using Microsoft.Practices.Unity;

namespace NextGenAp.Example
{
    public static class Program
    {
        public static int Main()
        {
            var server = new DriveServer();
            // Only Drive A gets an AdaptiveProgram; its version is the last supported entry,
            // 0x02000000, which BinaryHelper splits into major 2, minor 0.
            var apDrive = new DeviceDrive("Drive A", 1, 1) { AdaptiveProgram = new AdaptiveProgram() };
            apDrive.DriveProperties.APEngineVersion = Constants.SupportedApEngineVersions.Last();
            server.Drives.Add(apDrive);
            // Drive B has no AdaptiveProgram and keeps APEngineVersion 0.
            server.Drives.Add(new DeviceDrive("Drive B", 1, 2));

            // This static instance is also registered in the container below, so both routes see
            // these texts.
            var localization = FactoryInstanceContainer.Localization;
            // Texts go into the "en" table, which is Localization's default language; a key not
            // added here translates to an empty string.
            localization.Add("en", "NextGenAp", "Adaptive programming");
            localization.Add("en", "LoadingApEngine", "Loading the AP engine...");
            localization.Add("en", "ApEngineInformation", "AP engine");
            localization.Add("en", "ApEngineError", "AP engine error");
            localization.Add("en", "DriveNotConnected", "The drive is not connected.");
            localization.Add("en", "ApEngineVersionUnknown", "The AP engine version is unknown.");
            localization.Add("en", "ApEngineVersionNotSupported", "AP engine version {0}.{1} is not supported.");
            localization.Add("en", "ApplicationVersionNotSupported", "This version of the program does not support AP.");

            var navigation = new DriveNavigation();
            var windows = new WindowManagerViewModel();
            // The one DriveServer is registered twice, so IServer and IRepository resolve to the
            // same object.
            var container = new UnityContainer().RegisterInstance(localization).RegisterInstance(navigation).RegisterInstance(windows)
                .RegisterInstance<IServer>(server).RegisterInstance<IRepository>(server);

            // These handlers are subscribed before the module exists, so replies published while
            // it starts are printed too; a version of 0x02000000 prints as 2.0.
            Print<DriveConnectedMessage>(m => $"{m.DriveName} on {m.Channel}/{m.DriveNode}, AP engine {BinaryHelper.GetMajor(m.ApEngineVersion)}.{BinaryHelper.GetMinor(m.ApEngineVersion)}");
            Print<DriveWritingLockMessage>(m => $"{m.Channel}/{m.DriveNode} can write: {m.CanWrite}");
            Print<EngineStatusResultMessage>(m => $"{m.Channel}/{m.DriveNode} mode and result: {string.Join(", ", m.Data)}");
            Print<UnsupportedDriveMessage>(m => $"{m.Channel}/{m.DriveNode} has no AP engine");

            try
            {
                var module = new NextGenApModule(container);
                try
                {
                    // If Initialize throws, the finally block still lists the items registered so
                    // far before the outer catch reports it.
                    module.Initialize();
                }
                finally
                {
                    foreach (var item in navigation.Items)
                    {
                        Console.WriteLine($"Navigation item registered: {item.Id} \"{item.Text}\"");
                    }
                }

                Console.WriteLine($"Clicking it for {apDrive.Name} ({apDrive.Channel}/{apDrive.Node})");
                // Single throws unless exactly one item was registered; the call passes the
                // drive's name, channel and node.
                navigation.Items.Single().Action(apDrive.Name, apDrive.Channel, apDrive.Node);
                foreach (var title in windows.Titles.Values)
                {
                    Console.WriteLine($"Window open: \"{title}\"");
                }

                Console.WriteLine("The AP editor asks for the engine status of 1/1 and 1/2");
                // One request is for a drive with an AP engine and one is for a drive without.
                Messager.Instance.Publish(new EngineStatusMessage(1, 1));
                Messager.Instance.Publish(new EngineStatusMessage(1, 2));
                return 0;
            }
            catch (Exception e)
            {
                // Any exception from building, initializing, clicking or publishing ends the run
                // here with exit code 1.
                Console.WriteLine($"Stopped: {e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Each call adds one subscription that prints every message of type T, using describe to
        /// turn it into text.
        /// </summary>
        private static void Print<T>(Func<T, string> describe)
        {
            Messager.Instance.Subscribe<T>(m => Console.WriteLine($"Reply: {typeof(T).Name}: {describe(m)}"));
        }
    }
}
