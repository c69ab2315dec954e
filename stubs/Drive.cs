// Stand-in for the drives the host talks to (a device, not rebuilt): each drive keeps its
// connection, write access, user locks, parameters, files and, where it has one, its AP engine
// (AdaptiveProgram). DriveServer is the host's server and repository over those drives.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Modules.ParameterBrowser.ViewModel;
using Core.Utils.Interfaces;

namespace Core.Utils
{
    public enum DevInfoCode
    {
        APEngineVersion,
        DriveType
    }

    public enum UserLockBits
    {
        ApOnlyNumericParameterAccess
    }

    public enum UserLockState
    {
        NotBlocking,
        Blocking
    }

    public class DriveProperties
    {
        public uint APEngineVersion { get; set; }
    }

    public enum AdaptivePinType
    {
        Input,
        Output
    }

    public class AdaptivePin
    {
        public uint BlockId { get; set; }

        public AdaptivePinType Type { get; set; }

        public double? Value { get; set; }

        public int RawValue { get; set; }

        public int DisplayFormat { get; set; }
    }

    public enum AdaptiveManagementCommands
    {
        EngineStatus,
        SetEditMode,
        EndEditMode,
        SetNormalMode,
        EraseAdaptiveProgram,
        ActiveSemenceState,
        WritePassword
    }

    public enum AdaptiveEngineMode : ushort
    {
        Stopped,
        Running,
        Editing
    }

    public class AdaptiveManagementResp
    {
        public List<ushort> Data { get; set; }
    }

    /// <summary>
    /// A drive's AP engine. Each answer holds the engine's mode, then a result (0 when done).
    /// </summary>
    public class AdaptiveProgram
    {
        public AdaptiveEngineMode Mode { get; set; }

        public ushort ActiveSequence { get; set; }

        public ushort[] Password { get; set; } = new ushort[0];

        public List<AdaptivePin> Pins { get; } = new List<AdaptivePin>();

        public AdaptiveManagementResp WriteCommand(AdaptiveManagementCommands command, ushort[] arguments)
        {
            ushort result = 0;
            switch (command)
            {
                case AdaptiveManagementCommands.SetEditMode:
                    Mode = AdaptiveEngineMode.Editing;
                    break;
                case AdaptiveManagementCommands.EndEditMode:
                    Mode = AdaptiveEngineMode.Stopped;
                    break;
                case AdaptiveManagementCommands.SetNormalMode:
                    Mode = AdaptiveEngineMode.Running;
                    break;
                case AdaptiveManagementCommands.EraseAdaptiveProgram:
                    Pins.Clear();
                    ActiveSequence = 0;
                    Mode = AdaptiveEngineMode.Stopped;
                    break;
                case AdaptiveManagementCommands.ActiveSemenceState:
                    result = ActiveSequence;
                    break;
                case AdaptiveManagementCommands.WritePassword:
                    result = (ushort)(Password.SequenceEqual(arguments ?? new ushort[0]) ? 0 : 1);
                    break;
            }
            return new AdaptiveManagementResp { Data = new List<ushort> { (ushort)Mode, result } };
        }

        public List<AdaptivePin> AdaptiveBlockConnections(AdaptivePinType type, uint blockId)
        {
            return Pins.Where(p => p.Type == type && p.BlockId == blockId).ToList();
        }
    }

    public class DeviceDrive : IDeviceDrive, IDriveParameterSource, IUiDrive
    {
        public DeviceDrive(string name, int channel, int node)
        {
            Name = name;
            Channel = channel;
            Node = node;
        }

        public event EventHandler<DriveNotificationEventArgs> Notification;

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public string Name { get; }

        public int Channel { get; }

        public int Node { get; }

        public bool Connected { get; set; } = true;

        public bool WriteAccess { get; set; } = true;

        public uint DriveType { get; set; }

        /// <summary>
        /// The drive's AP engine; null for a drive without one.
        /// </summary>
        public AdaptiveProgram AdaptiveProgram { get; set; }

        public DriveProperties DriveProperties { get; } = new DriveProperties();

        public Dictionary<UserLockBits, UserLockState> UserLocks { get; } = new Dictionary<UserLockBits, UserLockState>();

        public List<DriveParameter> Parameters { get; } = new List<DriveParameter>();

        /// <summary>
        /// The drive's files by drive id and file id.
        /// </summary>
        public Dictionary<Tuple<int, int>, byte[]> Files { get; } = new Dictionary<Tuple<int, int>, byte[]>();

        public AdaptiveProgram GetAdaptiveProgram()
        {
            return AdaptiveProgram;
        }

        public IDriveParameterSource GetParameterSource()
        {
            return this;
        }

        public ParameterViewModel GetParameterViewModel(int group, int index)
        {
            var parameter = Parameters.FirstOrDefault(p => p.Group == group && p.Index == index);
            return parameter == null ? null : new ParameterViewModel { Parameter = parameter };
        }

        public void SetUserLock(UserLockBits bit, UserLockState state)
        {
            UserLocks[bit] = state;
            Notification?.Invoke(this, new DriveNotificationEventArgs(Channel, Node, new DriveNotification { UserLockStateChanged = true }));
        }

        public void ChangeConnection(bool connected, ConnectionEventType eventType)
        {
            Connected = connected;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(Channel, Node, Name, connected, eventType));
        }
    }

    public class DriveServer : IServer, IRepository
    {
        public List<DeviceDrive> Drives { get; } = new List<DeviceDrive>();

        public object GetDrive(int channel, int driveNode)
        {
            return Find(channel, driveNode);
        }

        /// <summary>
        /// A drive's parameter source, the drive itself.
        /// </summary>
        public object Load(int channel, int driveNode)
        {
            return Find(channel, driveNode);
        }

        public bool DriveConnected(int channel, int driveNode)
        {
            return Find(channel, driveNode)?.Connected == true;
        }

        public int GetDeviceInfoData(int channel, int driveNode, DevInfoCode code, out object value, out int length)
        {
            var drive = Find(channel, driveNode);
            value = drive == null ? null : (object)(code == DevInfoCode.APEngineVersion ? drive.DriveProperties.APEngineVersion : drive.DriveType);
            length = value == null ? 0 : sizeof(uint);
            return value == null ? 1 : 0;
        }

        public int ReadFile(int channel, int driveNode, int driveId, int fileId, out byte[] content)
        {
            content = null;
            var drive = Find(channel, driveNode);
            return drive != null && drive.Files.TryGetValue(Tuple.Create(driveId, fileId), out content) ? 0 : 1;
        }

        public int WriteFile(int channel, int driveNode, int flags, int driveId, int fileId, byte[] content)
        {
            var drive = Find(channel, driveNode);
            if (drive == null)
            {
                return 1;
            }
            drive.Files[Tuple.Create(driveId, fileId)] = content;
            return 0;
        }

        private DeviceDrive Find(int channel, int driveNode)
        {
            return Drives.FirstOrDefault(d => d.Channel == channel && d.Node == driveNode);
        }
    }
}
