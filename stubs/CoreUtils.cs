// Stand-in for the host program's services (Core.Utils, Core.Modules, Core.UserControls): its
// translations, drive navigation, window manager, parameter browser and helpers. The host's
// windows and dialogs are not shown; each service keeps what it was handed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Modules.ParameterBrowser.ViewModel;
using Core.UserControls.Dialogs;
using Core.Utils.Interfaces;

namespace Core.Utils
{
    public static class FactoryInstanceContainer
    {
        public static WindowHelper WindowHelper { get; } = new WindowHelper();

        public static Localization Localization { get; } = new Localization();

        public static ProgressDialog ProgressDialog { get; } = new ProgressDialog();
    }

    public class WindowHelper
    {
        private readonly Dictionary<string, Guid> windowIds = new Dictionary<string, Guid>();

        public Guid GetWindowId(string name)
        {
            if (!windowIds.TryGetValue(name, out Guid id))
            {
                windowIds[name] = id = Guid.NewGuid();
            }
            return id;
        }
    }

    /// <summary>
    /// The host's translations, a table of texts by key for each language.
    /// </summary>
    public class Localization
    {
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        private string language = "en";

        public event EventHandler<LanguageChangedEventArgs> LanguageChanging;

        public string Language
        {
            get => language;
            set
            {
                language = value;
                LanguageChanging?.Invoke(this, new LanguageChangedEventArgs(value));
            }
        }

        public void Add(string language, string key, string text)
        {
            if (!tables.TryGetValue(language, out var table))
            {
                tables[language] = table = new Dictionary<string, string>();
            }
            table[key] = text;
        }

        public string GetTranslation(string key)
        {
            return tables.TryGetValue(language, out var table) && table.TryGetValue(key, out string text) ? text : string.Empty;
        }
    }

    /// <summary>
    /// An item shown under every drive; the host calls Action with the drive's name, channel and node.
    /// </summary>
    public class NavigationItem
    {
        public string Id { get; set; }

        public string Text { get; set; }

        public Action<string, int, int> Action { get; set; }
    }

    public class DriveNavigation
    {
        public List<NavigationItem> Items { get; } = new List<NavigationItem>();

        public void AddItemAndRegisterActionToAllDrives(string id, string text, Action<string, int, int> action)
        {
            Items.Add(new NavigationItem { Id = id, Text = text, Action = action });
        }

        public void ChangeLanguage(string oldText, string newText)
        {
            foreach (var item in Items.Where(i => i.Text == oldText))
            {
                item.Text = newText;
            }
        }
    }

    public class ModuleServer
    {
        public Dictionary<string, object> FormData { get; } = new Dictionary<string, object>();

        public void PublishFormData(string moduleName, object data)
        {
            FormData[moduleName] = data;
        }
    }

    public static class Helpers
    {
        public static Version VersionInformation => typeof(Helpers).Assembly.GetName().Version;

        public static Window MainWindow => Application.Current?.MainWindow;
    }

    /// <summary>
    /// Versions are held as major (bits 24-31), minor (bits 16-23) and build (bits 0-15).
    /// </summary>
    public static class BinaryHelper
    {
        public static uint GetMajor(uint version)
        {
            return version >> 24;
        }

        public static uint GetMinor(uint version)
        {
            return (version >> 16) & 0xFF;
        }

        public static bool IsVersionSupported(uint[] supportedVersions, uint version)
        {
            return supportedVersions.Any(v => GetMajor(v) == GetMajor(version) && GetMinor(v) == GetMinor(version));
        }
    }

    public static class Constants
    {
        public static readonly uint[] SupportedApEngineVersions = { 0x01000000, 0x01010000, 0x02000000 };
    }

    public enum ConnectionEnum
    {
        ConnectManually,
        ConnectAutomatically
    }

    public static class InstanceContainer
    {
        public static ConnectionEnum ConnectionOptions { get; set; }
    }

    public class DriveAccessibilityService
    {
        public bool CanWriteToDrive(IDeviceDrive drive)
        {
            var deviceDrive = (DeviceDrive)drive;
            return deviceDrive.Connected && deviceDrive.WriteAccess;
        }
    }

    public static class UserLockStateManager
    {
        public static UserLockState GetUserLockState(IDeviceDrive drive, UserLockBits bit)
        {
            return ((DeviceDrive)drive).UserLocks.TryGetValue(bit, out UserLockState state) ? state : UserLockState.NotBlocking;
        }
    }

    public class UserInterfaceDrivesServices
    {
        private readonly IServer server;

        public UserInterfaceDrivesServices(IServer server)
        {
            this.server = server;
        }

        public IUiDrive GetDrive(int channel, int driveNode)
        {
            return server.GetDrive(channel, driveNode) as IUiDrive;
        }
    }
}

namespace Core.Utils.Interfaces
{
    public interface IUiDrive
    {
        IDriveParameterSource GetParameterSource();
    }
}

namespace Core.UserControls.Dialogs
{
    public class ProgressDialog
    {
        /// <summary>
        /// The text of the open dialog; null when none is open.
        /// </summary>
        public string Text { get; private set; }

        public void CreateAndShowDialog(string text, Visibility progressBarVisibility, bool cancelable)
        {
            Text = text;
        }

        public void Close()
        {
            Text = null;
        }
    }
}

namespace Core.Modules.WindowManager
{
    public class WindowManagerViewModel
    {
        private readonly Dictionary<Guid, Action<Guid>> disposers = new Dictionary<Guid, Action<Guid>>();

        /// <summary>
        /// The titles of the open windows by window id.
        /// </summary>
        public Dictionary<Guid, string> Titles { get; } = new Dictionary<Guid, string>();

        public object Activate(Guid windowId, string title, string moduleName, Func<string> state, Func<object> content, Action<Guid> disposer, object options)
        {
            Titles[windowId] = title;
            disposers[windowId] = disposer;
            return content();
        }

        public void CloseWindow(Guid windowId)
        {
            if (disposers.TryGetValue(windowId, out var disposer))
            {
                Titles.Remove(windowId);
                disposers.Remove(windowId);
                disposer(windowId);
            }
        }
    }
}

namespace Core.Modules.ParameterBrowser.ViewModel
{
    public enum DriveParameterType
    {
        Numeric,
        BinaryParameter,
        Definition
    }

    public class ParameterDTO
    {
        public int Group { get; set; }

        public int Index { get; set; }
    }

    public class DriveParameter : ParameterDTO, IDriveParameter
    {
        public DriveParameterType Type { get; set; }
    }

    public class ParameterViewModel
    {
        public object Parameter { get; set; }
    }

    public class DriveParameterSelectionViewModel
    {
        public bool BitSelectionVisibility { get; set; }

        /// <summary>
        /// Stand-in for the selection dialog: the user takes the parameter at currentAddress when
        /// the drive has it and its type is offered, and cancels (null) otherwise; no bit is chosen.
        /// </summary>
        public object ShowSingleParameterSelectionDialog(Window owner, out int? bit, IUiDrive drive, List<DriveParameterType> types, bool multipleSelection, object filter, ParameterDTO currentAddress)
        {
            bit = null;
            var parameter = currentAddress == null ? null : drive?.GetParameterSource().GetParameterViewModel(currentAddress.Group, currentAddress.Index)?.Parameter as IDriveParameter;
            return parameter != null && (types == null || types.Contains(parameter.Type)) ? currentAddress : null;
        }
    }
}
