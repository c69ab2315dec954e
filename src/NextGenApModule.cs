/*
 * Hosts an adaptive-program editor for connected drives inside the application's module framework.
 * Initialize registers a per-drive navigation item and preloads the plugin assemblies. Choosing
 * that item runs ViewActivated, which checks the OS, the application version, the connection and
 * the engine version. It then creates one MEF-composed view per channel/node pair, hooks
 * connection and notification events, opens a window and publishes a DriveConnectedMessage. The
 * first activation subscribes the request handlers on the shared Messager. Most handlers fetch the
 * drive's AdaptiveProgram through Server, send one command or file transfer, and publish a result
 * message, or UnsupportedDriveMessage when no program is available. Closing a window runs
 * FilteringDisposer, which unhooks those events and removes the view from the DriveDictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using IRepository = Core.Lib.Interface.IRepository;
using Core.Modules.ParameterBrowser.ViewModel;
using Core.UserControls.Dialogs;
using Core.Utils;
using Core.Utils.Interfaces;
using Microsoft.Practices.Unity;
using Core.Modules.WindowManager;
using ClassSerializer = Core.Lib.Utils.ClassSerializer;
using Core.Lib.Utils;
using System.Globalization;
using FileNameComparers;

namespace Dravevio.NextGenAP.ComposerModule.Pro
{
    [Microsoft.Practices.Prism.Modularity.ModuleDependency("WindowManagerModule")]
    [Microsoft.Practices.Prism.Modularity.ModuleDependency("RepositoryModule")]
    [Microsoft.Practices.Prism.Modularity.Module(ModuleName = "NextGenAp")]
    public partial class NextGenApModule : ModuleBase
    {
        /// <summary>
        /// Holds the translated label of the navigation item as it is currently shown. It is passed
        /// by ref so that a language change can look up the item under its old label and then store
        /// the new one. It stays null if the translation was empty at registration.
        /// </summary>
        private string ModuleNameText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NextGenApModule(IUnityContainer container) : base(container)
        {
            Dictionary = new DriveDictionary();
            // This subscription lasts for the module's lifetime; nothing in this class removes it.
            _mpLocalization.LanguageChanging += WindowHelper_LanguageChanging;
        }

        /// <summary>
        /// The only record of which drives already have a view, keyed both by channel/node and by
        /// window GUID. CreateView uses it to refuse duplicates, and the request handlers use it to
        /// ignore requests for missing or inactive views.
        /// </summary>
        private DriveDictionary Dictionary { get; }

        /// <summary>
        /// Makes the Messager subscriptions in ViewActivated happen once per module instance rather
        /// than once per drive, so opening a second drive does not register every handler again.
        /// </summary>
        private bool AlreadyConnected { get; set; }

        /// <summary>
        /// Turns the executing assembly's CodeBase URI into a local folder path, which is used as
        /// the base for the ApPlugins and Localization subfolders.
        /// </summary>
        public static string AssemblyDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                // Unescaping turns encoded characters such as %20 back into spaces, so an install
                // folder whose name contains spaces still resolves to a real path.
                string assemblyPath = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(assemblyPath);
            }
        }

        /// <summary>
        /// Reads ConnectionOptions on every call instead of caching it, so a change made between
        /// activations affects both the version checks in ViewActivated and the flag sent in
        /// DriveConnectedMessage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckAutoConnected()
        {
            // returns true when automatic connection is set
            return InstanceContainer.ConnectionOptions == ConnectionEnum.ConnectAutomatically;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize()
        {
            // The navigation item is registered before the plugins are loaded. ViewActivated, and
            // with it the plugin-based CreateView, runs only when that item is chosen later.
            RegisterNavigationItem();
            string path = AssemblyDirectory + @"\ApPlugins";
            // The ApPlugins folder must exist: DirectoryInfo.GetFiles throws
            // DirectoryNotFoundException for a missing path, and that exception would escape from
            // Initialize.
            LoadExternalAssemblies(path);
        }

        /// <summary>
        /// Builds a fresh view-state object that carries only the channel and node, then serializes
        /// it. OpenNewActiveXWindow passes this as the window's state callback, so a stored window
        /// records which drive it belonged to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SerializedStateValue(int channel, int driveNode)
        {
            NextGenApViewModule vm = new NextGenApViewModule();
            vm.DriveChannel = channel;
            vm.DriveNode = driveNode;
            return ClassSerializer.Serialize(vm);
        }

        /// <summary>
        /// If the translation for translationId is null or empty, nothing is registered and
        /// itemName keeps its previous value. Otherwise the callback is attached for every drive,
        /// and the shown label is stored in itemName as the key for later renaming.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void AddDriveNavigationItem(string translationId, ref string itemName, Action<string, int, int> callback)
        {
            var translation = _mpLocalization.GetTranslation(translationId);
            if (string.IsNullOrEmpty(translation)) return;

            _mpDriveNavigation.AddItemAndRegisterActionToAllDrives(translationId, translation, callback);
            itemName = translation;
        }

        /// <summary>
        /// Renames the item from oldName to the current translation and writes the new label back,
        /// so the next language change uses it as the lookup key. An empty translation leaves both
        /// the label and oldName unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateDriveNavigationItemName(string translationId,
            ref string oldName)
        {
            var translation = _mpLocalization.GetTranslation(translationId);
            if (string.IsNullOrEmpty(translation)) return;

            _mpDriveNavigation.ChangeLanguage(oldName, translation);
            oldName = translation;
        }

        /// <summary>
        /// Replies in one of three ways: UnsupportedDriveMessage when the drive has no adaptive
        /// program, nothing at all when the view is missing or inactive, or else the data returned
        /// by the ActiveSemenceState command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveActiveSequenceStateRequestMessageHandler(ActiveSequenceStateRequestMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            // IsActive is set to false by DriveConnectionChanged when the drive disconnects, so
            // requests from a disconnected view are dropped without any answer.
            if (Dictionary.GetView(o.Channel, o.DriveNode) == null || !Dictionary.GetView(o.Channel, o.DriveNode).IsActive)
            {
                return;
            }
            AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.ActiveSemenceState, null);
            Messager.Instance.Publish(new ActiveSequenceStateResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveBlockDefinitionFileReadingRequestMessageHandler(BlockDefinitionFileReadingRequestMessage o)
        {
            if (GetAdaptiveProgram(o.Channel, o.DriveNode) == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }

            _mpServer.PublishFormData(ModuleName, null);

            byte[] content;
            // The integer result code and the content are forwarded unchanged, so subscribers must
            // check the result before they use the content.
            int result = Server.ReadFile(o.Channel, o.DriveNode, o.DriveId, o.ApBlockFileId, out content);
            Messager.Instance.Publish(new BlockDefinitionFileReadMessage(o.Channel, o.DriveNode, result, content));
        }

        /// <summary>
        /// Builds a map from each requested block id to the current values of its pins of the
        /// requested type, then publishes it along with the original id list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveBlockIoValueRequestMessageHandler(BlockIoValueRequestMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            IView view = Dictionary.GetView(o.Channel, o.DriveNode);
            if (view == null || !view.IsActive)
            {
                return;
            }

            Dictionary<uint, List<double?>> blockInfo = new Dictionary<uint, List<double?>>();

            foreach (uint id in o.BlockIds)
            {
                // Activity is checked again before each block because a disconnect can mark the
                // view inactive partway through. The whole request is then abandoned without a
                // reply, and the values already collected are discarded.
                if (!view.IsActive)
                {
                    return;
                }
                List<AdaptivePin> pins = adaptiveProgram.AdaptiveBlockConnections((AdaptivePinType)o.PinType, id);
                // ConvertToDoubles returns null when the pin list is null, so a block can map to a
                // null list rather than an empty one.
                List<double?> values = ConvertToDoubles(pins);
                // Dictionary.Add throws ArgumentException if BlockIds contains the same id twice,
                // so the ids in one request must be distinct.
                blockInfo.Add(id, values);
            }
            Messager.Instance.Publish(new BlockIoValueResultMessage(o.Channel, o.DriveNode, o.PinType, o.BlockIds, blockInfo));
        }

        /// <summary>
        /// Reports Protected only when the drive exists and its ApOnlyNumericParameterAccess user
        /// lock is Blocking. A drive that is not found counts as not protected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ApProgramProtectionStatus GetProgramProtectionStatus(int channel, int driveNode)
        {
            IDeviceDrive drive = (IDeviceDrive) Server.GetDrive(channel, driveNode);
            if (drive == null)
            {
                return ApProgramProtectionStatus.NotProtected;
            }
            if (UserLockStateManager.GetUserLockState(drive, UserLockBits.ApOnlyNumericParameterAccess) == UserLockState.Blocking)
            {
                return ApProgramProtectionStatus.Protected;
            }

            return ApProgramProtectionStatus.NotProtected;
        }

        /// <summary>
        /// Passed to WindowMetaData.Activate as the window's disposer. It undoes what
        /// InitializeView attached: the connection handler, the view activity handler and the drive
        /// notification handler. Each step tolerates a missing repository, view, server or drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilteringDisposer(Guid windowGuid)
        {
            if (Dictionary == null)
            {
                return;
            }
            DriveItem driveItem = Dictionary.GetDriveItem(windowGuid);
            if (driveItem == null)
            {
                return;
            }

            if (Repository != null)
            {
                var driveParameterSource = (IDriveParameterSource)Repository.Load(driveItem.Channel, driveItem.DriveNode);
                if (driveParameterSource != null)
                {
                    driveParameterSource.ConnectionChanged -= DriveConnectionChanged;
                }
            }

            IView view = Dictionary.GetView(driveItem.Channel, driveItem.DriveNode);
            if (view != null)
            {
                view.ActivityChanged -= ControlDriveView_ActivityChanged;
            }

            if (Server != null)
            {
                IDeviceDrive drive = (IDeviceDrive)Server.GetDrive(driveItem.Channel, driveItem.DriveNode);
                if (drive != null)
                {
                    drive.Notification -= Drive_Notification;
                }
            }

            // Removal comes last because GetView above still needs the mapping. Once the view is
            // removed, a later activation builds a fresh view through CreateView.
            Dictionary.RemoveView(windowGuid);
        }

        /// <summary>
        /// Reacts to the event types the drive's parameter source raises. ConnectionChanged updates
        /// the view's activity and announces connect or disconnect. DriveRemoved saves the file and
        /// closes the window. Refresh only republishes the writing lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            var view = Dictionary.GetView(e.Channel, e.Node);

            if (view != null && e.EventType == ConnectionEventType.ConnectionChanged)
            {
                view.IsActive = e.IsConnected;
            }

            if (e.IsConnected && e.EventType == ConnectionEventType.ConnectionChanged)
            {
                var driveParameterSource = (IDriveParameterSource)Repository.Load(e.Channel, e.Node);
                // On a reconnect the engine version comes from the drive properties, whereas
                // ViewActivated reads it with GetDeviceInfoData.
                uint version = driveParameterSource.DriveProperties.APEngineVersion;
                // The later (uint?) cast unboxes, so the reported drive type must be a boxed uint
                // or null; a null gives a null drive type in the message.
                Server.GetDeviceInfoData(e.Channel, e.Node, DevInfoCode.DriveType, out object driveType, out int _);

                var driveConnectedMsg = new DriveConnectedMessage(e.DriveName, e.Channel, e.Node, version, (uint?)driveType, CheckAutoConnected());
                driveConnectedMsg.DriveProperties = driveParameterSource.DriveProperties;

                Messager.Instance.Publish(driveConnectedMsg);
                return;
            }

            if (!e.IsConnected && e.EventType == ConnectionEventType.ConnectionChanged)
            {
                Messager.Instance.Publish(new DriveDisconnectedMessage(e.Channel, e.Node));
                return;
            }

            if (e.EventType == ConnectionEventType.DriveRemoved)
            {
                // The file is saved only when the concrete view is a MainView. The as-cast yields
                // null for a missing view or any other view type, and the null-conditional call
                // then does nothing.
                MainView wnd = view as MainView;
                wnd?.SaveFile();

                var windowManager = WindowMetaData as WindowManagerViewModel;
                if (windowManager != null)
                {
                    // The GUID comes from the module name plus the drive name, the same key that
                    // CreateView and OpenNewActiveXWindow use, so it identifies this drive's
                    // window.
                    var windowGuid = FactoryInstanceContainer.WindowHelper.GetWindowId(ModuleName + e.DriveName);
                    windowManager.CloseWindow(windowGuid);
                }
                return;
            }

            if (e.EventType == ConnectionEventType.Refresh)
            {
                UpdateDriveWritingLock(e.Channel, e.Node);
            }
        }

        /// <summary>
        /// Returns false and does nothing when the drive already has a view. Otherwise it points
        /// localization at the Localization folder and composes a MEF catalog over the ApPlugins
        /// DLLs. It registers the single exported IView under the channel/node pair and the window
        /// GUID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateView(string driveName, int driveChannel, int driveNode)
        {
            if (Dictionary.GetView(driveChannel, driveNode) != null)
            {
                return false;
            }

            LocalizationManager.UpdateLanguageSourceDirectory(AssemblyDirectory + @"\Localization");

            string pluginDirectory = AssemblyDirectory + @"\ApPlugins";
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(pluginDirectory, "*.dll"));

            var container = new CompositionContainer(catalog);
            Guid windowGuid = FactoryInstanceContainer.WindowHelper.GetWindowId(ModuleName + driveName);
            try
            {
                // GetExport requires exactly one IView export in the catalog; with zero or
                // several, MEF throws, and no view is added.
                Dictionary.AddView(driveChannel, driveNode, windowGuid, container.GetExport<IView>().Value);
            }
            catch (ReflectionTypeLoadException)
            {
                _mpLogger.Error("ErrorLoadingTypesFromAssembly", this.GetType(), "CreateView");
                // The type-load failure is logged and rethrown, so ViewActivated stops before it
                // attaches handlers or subscribes to messages.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Sends the erase command without checking whether the view is active or the program is
        /// protected, and forwards the response data, or null if there was no response.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveEraseProgramMessageHandler(EraseProgramMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.EraseAdaptiveProgram, null);
            Messager.Instance.Publish(new EraseProgramResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveProgramFileReadingRequestMessageHandler(ProgramFileReadingRequestMessage o)
        {
            // Protection is checked before support, so a protected program gets a fixed result
            // code with null content, and the drive file is never read.
            if (GetProgramProtectionStatus(o.Channel, o.DriveNode) == ApProgramProtectionStatus.Protected)
            {
                Messager.Instance.Publish(new ProgramFileReadMessage(o.Channel, o.DriveNode, 8, null));
                return;
            }
            if (GetAdaptiveProgram(o.Channel, o.DriveNode) == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            byte[] content;
            int result = Server.ReadFile(o.Channel, o.DriveNode, o.DriveId, o.ApFileId, out content);
            Messager.Instance.Publish(new ProgramFileReadMessage(o.Channel, o.DriveNode, result, content));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveProgramFileWritingRequestMessageHandler(ProgramFileWritingRequestMessage o)
        {
            if (GetAdaptiveProgram(o.Channel, o.DriveNode) == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            // Unlike the read path, writing does not check program protection before it calls
            // Server.WriteFile.
            int result = Server.WriteFile(o.Channel, o.DriveNode, 0, o.DriveId, o.ApFileId, o.Data);
            Messager.Instance.Publish(new ProgramFileWrittenMessage(o.Channel, o.DriveNode, result));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveEndEditModeMessageHandler(EndEditModeMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
            }
            else
            {
                // This is the only mode command that sends data: a one-word array holding 0. The
                // others pass null.
                AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.EndEditMode, new ushort[] { 0 });
                Messager.Instance.Publish(new EndEditModeResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveEngineStatusMessageHandler(EngineStatusMessage o)
        {
            // A protected program is answered with a fixed two-word status list, and the engine is
            // never queried.
            if (GetProgramProtectionStatus(o.Channel, o.DriveNode) == ApProgramProtectionStatus.Protected)
            {
                Messager.Instance.Publish(new EngineStatusResultMessage(o.Channel, o.DriveNode, new List<ushort> { 16, 0 }));
                return;
            }
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }
            AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.EngineStatus, null);
            Messager.Instance.Publish(new EngineStatusResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
        }

        /// <summary>
        /// Returns null when the server has no drive at that address, and otherwise whatever the
        /// drive returns. Callers treat any null result as an unsupported drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AdaptiveProgram GetAdaptiveProgram(int channel, int driveNode)
        {
            IDeviceDrive drive = (IDeviceDrive)Server.GetDrive(channel, driveNode);
            if (drive == null)
            {
                return null;
            }
            return drive.GetAdaptiveProgram();
        }

        /// <summary>
        /// Returns every value that Enum.GetValues yields for DriveParameterType, in that order,
        /// except those listed. For example, passing { Definition } returns all the other values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DriveParameterType> GetParameterTypeList(List<DriveParameterType> unsupportedTypes)
        {
            var supportedTypes = new List<DriveParameterType>();
            foreach (DriveParameterType enumTypeValue in
                    Enum.GetValues(typeof(DriveParameterType)).Cast<DriveParameterType>())
            {
                if (unsupportedTypes.Contains(enumTypeValue)) continue;
                supportedTypes.Add(enumTypeValue);
            }
            return supportedTypes;
        }

        /// <summary>
        /// Produces one entry per pin, in pin order, so indexes line up with the pins. A pin with a
        /// Value is used as it is. Otherwise the raw integer is scaled by DisplayFormat through
        /// text, and a null entry is added when the text will not parse. A null pin list gives
        /// null, not an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<double?> ConvertToDoubles(IEnumerable<AdaptivePin> adaptivePins)
        {
            if (adaptivePins == null)
            {
                return null;
            }

            var doubles = new List<double?>();
            foreach (AdaptivePin pin in adaptivePins)
            {
                if (pin.Value != null)
                {
                    doubles.Add(pin.Value);   
                }
                else
                {
                    string raw = pin.RawValue.ToString(CultureInfo.CurrentUICulture); // to be on the safe side otherwise casting back to string will fail if contains decimal separator
                    if (pin.DisplayFormat > 0)
                    {
                        // Worked example: RawValue 5 with DisplayFormat 3 gives raw "5" and
                        // insertPos -2, so three zeros are prepended to get "0005", insertPos
                        // becomes 1, and the result is "0.005"; RawValue -5 gives "-0.005".
                        var insertPos = raw.Length - pin.DisplayFormat;
                        var signLength = pin.RawValue < 0 ? CultureInfo.CurrentUICulture.NumberFormat.NegativeSign.Length : 0;
                        // The loop pads with leading zeros after the sign until at least one digit
                        // stays before the separator, so Insert never gets an index inside the sign.
                        for (; insertPos < signLength + 1; insertPos++)
                        {
                            raw = raw.Insert(signLength, "0");
                        }

                        // For example, RawValue 1234 with DisplayFormat 2 gives raw "1234" and
                        // insertPos 2, needs no padding, and becomes "12.34" with a "." separator.
                        // A DisplayFormat of 0 or less parses the raw integer as it is.
                        raw = raw.Insert(insertPos, CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);
                    }
                    
                    // try convert to double first to not show incorrect values as zero
                    if (double.TryParse(raw, NumberStyles.Float, CultureInfo.CurrentUICulture, out var output))
                    {
                        doubles.Add(output);
                    }
                    else
                    {
                        doubles.Add(null);
                    }
                }
            }

            return doubles;
        }

        /// <summary>
        /// A null response gives null data, so every result message built from it can carry a null
        /// list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ushort> GetResponseData(AdaptiveManagementResp response)
        {
            return response?.Data;
        }

        /// <summary>
        /// Errors from the drive lookup or from publishing are logged instead of thrown, so a
        /// failure here does not escape from Drive_Notification.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishProgramProtectionStatus(int channel, int driveNode)
        {
            try
            {
                ApProgramProtectionStatus status = GetProgramProtectionStatus(channel, driveNode);
                Messager.Instance.Publish(new ApProgramProtectionChangedMessage(channel, driveNode, status));
            }
            catch (Exception ex)
            {
                string s = string.Concat("TitleProbablyCommunicationError", ex.ToString(), "TitleProbablyCommunicationSolution");
                Logger.Instance.Error(ex.GetType(), s);
            }
        }

        /// <summary>
        /// Only user-lock changes are handled. Both the protection status and the writing lock are
        /// recomputed and republished for that drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Drive_Notification(object sender, DriveNotificationEventArgs e)
        {
            if (e.Notification.UserLockStateChanged)
            {
                PublishProgramProtectionStatus(e.Channel, e.Node);
                UpdateDriveWritingLock(e.Channel, e.Node);
            }
        }

        /// <summary>
        /// Publishes whether DriveAccessibilityService allows writing to the drive. It does nothing
        /// when the server, the drive or the service is missing, and logs exceptions instead of
        /// throwing. It runs when a new view is set up, on Refresh events and on user-lock changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDriveWritingLock(int channel, int driveNode)
        {
            try
            {
                IDeviceDrive drive = (IDeviceDrive)Server?.GetDrive(channel, driveNode);
                if (drive == null || DriveAccessibilityService == null)
                {
                    return;
                }
                var message = new DriveWritingLockMessage(channel, driveNode, DriveAccessibilityService.CanWriteToDrive(drive));
                Messager.Instance.Publish(message);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex.GetType(), ex.ToString());
            }
        }

        /// <summary>
        /// Shows the single-parameter selection dialog and replies with a
        /// DriveParameterSelectedMessage. Cancelling or any lookup failure sends a null parameter,
        /// bit 0 and Numeric. No reply is sent only when no view model resolves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveParameterSelectionRequestMessageHandler(ParameterSelectionWindowRequestMessage message)
		{
			var viewModel = Container.Resolve<DriveParameterSelectionViewModel>();
            if (viewModel == null)
            {
				return;
			}

			// Drive
            IUiDrive drive = UserInterfaceDrivesServices.GetDrive(message.Channel, message.DriveNode);

            List<DriveParameterType> parameterType = null;
            int? bit;
            viewModel.BitSelectionVisibility = message.BitVisible;
			// With filtering on, a bool target excludes Definition parameters and any other target
			// excludes BinaryParameter. With filtering off, a null type list is passed to the
			// dialog.
			if (message.IsFilteringOn)
			{
                if (message.Type == typeof(bool))
                {
                    parameterType = this.GetParameterTypeList(new List<DriveParameterType>() { DriveParameterType.Definition });
                }
                else
                {
                    parameterType = this.GetParameterTypeList(new List<DriveParameterType>() { DriveParameterType.BinaryParameter });
                }
			}

            ParameterDTO selectedParameter = viewModel.ShowSingleParameterSelectionDialog(
                Helpers.MainWindow,
                out bit, drive,
                parameterType, false, null, message.CurrentAddress) as ParameterDTO;

            if (selectedParameter == null)
            {
                Messager.Instance.Publish(new DriveParameterSelectedMessage(message.Channel, message.DriveNode, null, 0, DriveParameterType.Numeric));
                return;
            }

            // Parameter Source
            IDeviceDrive sourceDevice = (IDeviceDrive) Server.GetDrive(message.Channel, message.DriveNode);
            if (sourceDevice == null || sourceDevice.GetParameterSource() == null)
            {
				Logger.Instance.Error("Could not de-serialize parameter");
                Messager.Instance.Publish(new DriveParameterSelectedMessage(message.Channel, message.DriveNode, null, 0, DriveParameterType.Numeric));
                return;
            }

            ParameterViewModel parameterViewModel = sourceDevice.GetParameterSource().GetParameterViewModel(selectedParameter.Group, selectedParameter.Index);
            if (parameterViewModel == null || parameterViewModel.Parameter == null)
            {
                Messager.Instance.Publish(new DriveParameterSelectedMessage(message.Channel, message.DriveNode, null, 0, DriveParameterType.Numeric));
                return;
            }

            // The type is taken from the drive's live parameter source, not from the selected DTO,
            // which is why the source lookup above has to succeed.
            DriveParameterType selectedType = ((IDriveParameter)parameterViewModel.Parameter).Type;
            Messager.Instance.Publish(new DriveParameterSelectedMessage(message.Channel, message.DriveNode, selectedParameter, bit, selectedType));
        }

        /// <summary>
        /// Asks the engine to enter edit mode with no data, and forwards the response data or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveRequestEditModeMessageHandler(RequestEditModeMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
            }
            else
            {
                AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.SetEditMode, null);
                Messager.Instance.Publish(new RequestEditModeResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
            }
        }

        /// <summary>
        /// Asks the engine to switch back to normal running mode with no data, and forwards the
        /// response data or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveRequestRunningModeMessageHandler(RequestRunningModeMessage o)
        {
            AdaptiveProgram adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
            }
            else
            {
                AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.SetNormalMode, null);
                Messager.Instance.Publish(new RequestRunningModeResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
            }
        }

        /// <summary>
        /// Loads every DLL under the folder and its subfolders. Paths that FileNameComparer treats
        /// as equal are loaded only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadExternalAssemblies(string path)
        {
            // Loading external assemblies for serialization
            var directoryInfo = new DirectoryInfo(path);
            foreach (var fileInfo in directoryInfo.GetFiles("*.dll", SearchOption.AllDirectories).Select(x => x.FullName).Distinct(new FileNameComparer()).ToList())
            {
                try
                {
                    // Failures are swallowed per file, so one bad or unloadable DLL does not stop
                    // the rest from loading.
                    Assembly.LoadFrom(fileInfo);
                }
                catch
                {
                    // If the assembly does not exist or is incorrect it won't be lost when initializing services. 
                }
            }
            Assembly.Load(typeof(System.Windows.Clipboard).Assembly.FullName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowHelper_LanguageChanging(object sender, LanguageChangedEventArgs e)
        {
            // Switches the localization manager first, then renames the navigation item using the
            // label stored in ModuleNameText.
            LocalizationManager.UpdateLanguage(e.Language);
            UpdateDriveNavigationItemName(ModuleName, ref ModuleNameText);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowMetaData_ViewActivated(string driveName, int channel, int driveNode)
        {
            // The navigation callback always asks for the window to be opened, including when the
            // view already exists.
            ViewActivated(driveName, channel, driveNode, true); // Auto Open Window
        }

        /// <summary>
        /// Runs a series of gates, each of which shows a message box and returns: OS version,
        /// application version, connection, unknown engine, and unsupported engine. Only then does
        /// it create or reuse the view, subscribe the handlers and announce the connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ViewActivated(string driveName, int channel, int driveNode, bool autoOpenWindow)
        {
            // In WinXp, the APEng Module doesn't seems to work
            if (Environment.OSVersion.Version.Major < 6)
            {
                System.Windows.MessageBox.Show(FactoryInstanceContainer.Localization.GetTranslation("ApEngineInformation"),
                    FactoryInstanceContainer.Localization.GetTranslation("ApEngineInformation"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            Version applicationVersion = Helpers.VersionInformation;
            // Only releases 1.0 through 1.8 are rejected here. For example, 1.8 is refused, while
            // 1.9, 2.0 and any 0.x version pass.
            if (applicationVersion.Major == 1 && applicationVersion.Minor < 9)
            {
                System.Windows.MessageBox.Show(FactoryInstanceContainer.Localization.GetTranslation("ApplicationVersionNotSupported"),
                    FactoryInstanceContainer.Localization.GetTranslation("ApEngineInformation"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            if (!Server.DriveConnected(channel, driveNode))
            {
                System.Windows.MessageBox.Show(FactoryInstanceContainer.Localization.GetTranslation("DriveNotConnected"),
                    FactoryInstanceContainer.Localization.GetTranslation("ApEngineError"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            Server.GetDeviceInfoData(channel, driveNode, DevInfoCode.APEngineVersion, out object version, out int length);
            try
            {
                // Convert.ToUInt32 turns null into 0 and throws for values it cannot convert,
                // which are then set to 0. Either way version ends up a boxed uint, so the (uint)
                // unboxing casts below succeed.
                version = Convert.ToUInt32(version);
            }
            catch
            {
                version = 0u;
            }

            Server.GetDeviceInfoData(channel, driveNode, DevInfoCode.DriveType, out object driveType, out length);
            try
            {
                driveType = Convert.ToUInt32(driveType);
            }
            catch
            {
                driveType = 0u;
            }

            // With manual connection, a drive type and version that are both zero mean the engine
            // cannot be identified. Automatic connection skips this check and the
            // supported-version check below.
            if (!CheckAutoConnected() && (uint)driveType == 0u && (uint)version == 0u)
            {
                System.Windows.MessageBox.Show(FactoryInstanceContainer.Localization.GetTranslation("ApEngineVersionUnknown"),
                    FactoryInstanceContainer.Localization.GetTranslation("ApEngineInformation"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            if (!CheckAutoConnected() && !BinaryHelper.IsVersionSupported(Constants.SupportedApEngineVersions, (uint)version))
            {
                // Major and minor are split out only to fill in the placeholders of the error
                // text.
                var apEngineMajor = BinaryHelper.GetMajor((uint)version);
                var apEngineMinor = BinaryHelper.GetMinor((uint)version);
                System.Windows.MessageBox.Show(
                    string.Format(FactoryInstanceContainer.Localization.GetTranslation("ApEngineVersionNotSupported"), apEngineMajor, apEngineMinor),
                    FactoryInstanceContainer.Localization.GetTranslation("ApEngineError"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }

            if (CheckAutoConnected())
            {
                // In automatic-connection mode, the drive type sent on is replaced with a fixed
                // value, whatever the drive reported.
                driveType = 16777216u;
            }

            // If a view already exists, the window is only reopened. No handlers are attached
            // again and no DriveConnectedMessage is published again.
            if (Dictionary.GetView(channel, driveNode) != null)
            {
                if (autoOpenWindow)
                {
                    OpenNewActiveXWindow(driveName, channel, driveNode);
                }
                return;
            }

            // The existing-view case has already returned, so CreateView returns true here and
            // InitializeView attaches the drive event handlers.
            bool isNewView = CreateView(driveName, channel, driveNode);
            InitializeView(channel, driveNode, isNewView);

            if (!AlreadyConnected)
            {
                Messager.Instance.Subscribe<BlockDefinitionFileReadingRequestMessage>(DriveBlockDefinitionFileReadingRequestMessageHandler);
                Messager.Instance.Subscribe<UnlockPasswordMessage>(DriveUnlockPasswordMessageHandler);
                Messager.Instance.Subscribe<ProgramFileReadingRequestMessage>(DriveProgramFileReadingRequestMessageHandler);
                Messager.Instance.Subscribe<ProgramFileWritingRequestMessage>(DriveProgramFileWritingRequestMessageHandler);
                Messager.Instance.Subscribe<EngineStatusMessage>(DriveEngineStatusMessageHandler);
                Messager.Instance.Subscribe<RequestEditModeMessage>(DriveRequestEditModeMessageHandler);
                Messager.Instance.Subscribe<EndEditModeMessage>(DriveEndEditModeMessageHandler);
                Messager.Instance.Subscribe<RequestRunningModeMessage>(DriveRequestRunningModeMessageHandler);
                Messager.Instance.Subscribe<EraseProgramMessage>(DriveEraseProgramMessageHandler);
                Messager.Instance.Subscribe<BlockIoValueRequestMessage>(DriveBlockIoValueRequestMessageHandler);
                Messager.Instance.Subscribe<ActiveSequenceStateRequestMessage>(DriveActiveSequenceStateRequestMessageHandler);
                Messager.Instance.Subscribe<ParameterSelectionWindowRequestMessage>(DriveParameterSelectionRequestMessageHandler);
                AlreadyConnected = true;
            }

            if (autoOpenWindow)
            {
                OpenNewActiveXWindow(driveName, channel, driveNode);
            }

            // The drive properties in the connect message come from the repository's parameter
            // source, and the message is published after the window has been opened.
            var driveParameterSource = (IDriveParameterSource)Repository.Load(channel, driveNode);

            var message = new DriveConnectedMessage(driveName, channel, driveNode, (uint)version, (uint)driveType, CheckAutoConnected());
            message.DriveProperties = driveParameterSource.DriveProperties;

            Messager.Instance.Publish(message);
        }

        /// <summary>
        /// Removing each handler before adding it keeps at most one DriveConnectionChanged and one
        /// Drive_Notification attached, even if a view is set up again for the same drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeView(int channel, int driveNode, bool isNewView)
        {
            if (isNewView)
            {
                var driveParameterSource = (IDriveParameterSource)Repository.Load(channel, driveNode);
                driveParameterSource.ConnectionChanged -= DriveConnectionChanged;
                driveParameterSource.ConnectionChanged += DriveConnectionChanged;

                var drive = (IDeviceDrive)Server.GetDrive(channel, driveNode);
                drive.Notification -= Drive_Notification;
                drive.Notification += Drive_Notification;

                UpdateDriveWritingLock(channel, driveNode);
            }

            string progressText = FactoryInstanceContainer.Localization.GetTranslation("LoadingApEngine");
            FactoryInstanceContainer.ProgressDialog.CreateAndShowDialog(progressText, System.Windows.Visibility.Hidden, false);

            IView view = Dictionary.GetView(channel, driveNode);
            // Marking the view active is what lets the request handlers answer it. Handlers that
            // check activity drop requests from views that are not active.
            view.IsActive = true;
            view.ModuleName = ModuleName;
            view.ReconnectDataSource = () => DriveBlockCommunication_ReconnectToDataSource();
            view.Dispose = () => null;
            // FilteringDisposer removes this handler when the window closes.
            view.ActivityChanged += ControlDriveView_ActivityChanged;

            FactoryInstanceContainer.ProgressDialog.Close();
        }

        /// <summary>
        /// The module name serves as the translation id, and its translated label is stored in
        /// ModuleNameText for later renaming.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterNavigationItem()
        {
            AddDriveNavigationItem(ModuleName, ref ModuleNameText, WindowMetaData_ViewActivated);
        }

        /// <summary>
        /// The window title is the translated module name followed by " Drive" and the
        /// channel/node, so channel 1, node 3 gives "&lt;translation&gt; Drive1/3". The GUID
        /// matches the one used by CreateView and DriveConnectionChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenNewActiveXWindow(string driveName, int channel, int driveNode)
        {
            var windowTitle = " Drive" + channel + "/" + driveNode;
            var windowGuid = FactoryInstanceContainer.WindowHelper.GetWindowId(ModuleName + driveName);
            windowTitle = FactoryInstanceContainer.Localization.GetTranslation(ModuleName) + windowTitle;
            // The view is looked up once, here, and captured by the content callback, so the
            // window keeps showing this instance.
            IView view = Dictionary.GetView(channel, driveNode);

            WindowMetaData.Activate(windowGuid,
                windowTitle, ModuleName,
                () => SerializedStateValue(channel, driveNode),
                () => view,
                FilteringDisposer,
                null);
        }

        /// <summary>
        /// A failure to get the adaptive program is logged and treated as an unsupported drive. A
        /// failure while sending the WritePassword command, which is sent with no data, is logged
        /// and produces no reply message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DriveUnlockPasswordMessageHandler(UnlockPasswordMessage o)
        {
            AdaptiveProgram adaptiveProgram;
            try
            {
                adaptiveProgram = GetAdaptiveProgram(o.Channel, o.DriveNode);
            }
            catch(Exception exception)
            {
                string s = LocalizationManager.Instance[this, "TitleProbablyCommunicationError"];
                Logger.Instance.Error(exception.GetType(), s);

                adaptiveProgram = null;
            }

            if (adaptiveProgram == null)
            {
                Messager.Instance.Publish(new UnsupportedDriveMessage(o.Channel, o.DriveNode));
                return;
            }

            try
            {
                AdaptiveManagementResp response = adaptiveProgram.WriteCommand(AdaptiveManagementCommands.WritePassword, null);
                Messager.Instance.Publish(new UnlockPasswordResultMessage(o.Channel, o.DriveNode, GetResponseData(response)));
            }
            catch (Exception exception)
            {
                string s = LocalizationManager.Instance[this, "TitleProbablyCommunicationSolution"];
                Logger.Instance.Error(exception.GetType(), s);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ControlDriveView_ActivityChanged(object sender, ContentActiveEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object DriveBlockCommunication_ReconnectToDataSource()
        {
            return null;
        }
    }
}
