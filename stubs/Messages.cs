// Stand-in for the AP product's other assemblies that the module shares with the AP editor: the
// messages carried on the Messager (Dravevio.NextGenAP.Core.Messages.*) and the types they carry
// (Dravevio.NextGenAP.Controls.*). Requests come from the editor, the rest from the module.
using System;
using System.Collections.Generic;
using Core.Modules.ParameterBrowser.ViewModel;
using Core.Utils;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Models;

namespace Dravevio.NextGenAP.Controls.Io
{
    public enum PinType
    {
        Input,
        Output
    }
}

namespace Dravevio.NextGenAP.Controls.Models
{
    public enum ApProgramProtectionStatus
    {
        NotProtected,
        Protected
    }
}

namespace Dravevio.NextGenAP.Core.Messages
{
    public abstract class DriveMessage
    {
        protected DriveMessage(int channel, int driveNode)
        {
            Channel = channel;
            DriveNode = driveNode;
        }

        public int Channel { get; }

        public int DriveNode { get; }
    }

    /// <summary>
    /// The AP engine's answer to a command.
    /// </summary>
    public abstract class EngineResultMessage : DriveMessage
    {
        protected EngineResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode)
        {
            Data = data;
        }

        public List<ushort> Data { get; }
    }

    /// <summary>
    /// A file read from the drive: Result is 0 when read, else the drive's error code.
    /// </summary>
    public abstract class FileReadMessage : DriveMessage
    {
        protected FileReadMessage(int channel, int driveNode, int result, byte[] content) : base(channel, driveNode)
        {
            Result = result;
            Content = content;
        }

        public int Result { get; }

        public byte[] Content { get; }
    }
}

namespace Dravevio.NextGenAP.Core.Messages.APEngineStatus
{
    public class EngineStatusMessage : DriveMessage { public EngineStatusMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class RequestEditModeMessage : DriveMessage { public RequestEditModeMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class EndEditModeMessage : DriveMessage { public EndEditModeMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class RequestRunningModeMessage : DriveMessage { public RequestRunningModeMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class EraseProgramMessage : DriveMessage { public EraseProgramMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class UnlockPasswordMessage : DriveMessage { public UnlockPasswordMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class ActiveSequenceStateRequestMessage : DriveMessage { public ActiveSequenceStateRequestMessage(int channel, int driveNode) : base(channel, driveNode) { } }

    public class EngineStatusResultMessage : EngineResultMessage { public EngineStatusResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class RequestEditModeResultMessage : EngineResultMessage { public RequestEditModeResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class EndEditModeResultMessage : EngineResultMessage { public EndEditModeResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class RequestRunningModeResultMessage : EngineResultMessage { public RequestRunningModeResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class EraseProgramResultMessage : EngineResultMessage { public EraseProgramResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class UnlockPasswordResultMessage : EngineResultMessage { public UnlockPasswordResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }
    public class ActiveSequenceStateResultMessage : EngineResultMessage { public ActiveSequenceStateResultMessage(int channel, int driveNode, List<ushort> data) : base(channel, driveNode, data) { } }

    public class ApProgramProtectionChangedMessage : DriveMessage
    {
        public ApProgramProtectionChangedMessage(int channel, int driveNode, ApProgramProtectionStatus status) : base(channel, driveNode)
        {
            Status = status;
        }

        public ApProgramProtectionStatus Status { get; }
    }
}

namespace Dravevio.NextGenAP.Core.Messages.BlockConnections
{
    public class BlockIoValueRequestMessage : DriveMessage
    {
        public BlockIoValueRequestMessage(int channel, int driveNode, PinType pinType, uint[] blockIds) : base(channel, driveNode)
        {
            PinType = pinType;
            BlockIds = blockIds;
        }

        public PinType PinType { get; }

        public uint[] BlockIds { get; }
    }

    public class BlockIoValueResultMessage : DriveMessage
    {
        public BlockIoValueResultMessage(int channel, int driveNode, PinType pinType, uint[] blockIds, Dictionary<uint, List<double?>> values) : base(channel, driveNode)
        {
            PinType = pinType;
            BlockIds = blockIds;
            Values = values;
        }

        public PinType PinType { get; }

        public uint[] BlockIds { get; }

        /// <summary>
        /// The pin values of each block, in pin order.
        /// </summary>
        public Dictionary<uint, List<double?>> Values { get; }
    }
}

namespace Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile
{
    public class BlockDefinitionFileReadingRequestMessage : DriveMessage
    {
        public BlockDefinitionFileReadingRequestMessage(int channel, int driveNode, int driveId, int apBlockFileId) : base(channel, driveNode)
        {
            DriveId = driveId;
            ApBlockFileId = apBlockFileId;
        }

        public int DriveId { get; }

        public int ApBlockFileId { get; }
    }

    public class BlockDefinitionFileReadMessage : FileReadMessage { public BlockDefinitionFileReadMessage(int channel, int driveNode, int result, byte[] content) : base(channel, driveNode, result, content) { } }
}

namespace Dravevio.NextGenAP.Core.Messages.ProgramFile
{
    public class ProgramFileReadingRequestMessage : DriveMessage
    {
        public ProgramFileReadingRequestMessage(int channel, int driveNode, int driveId, int apFileId) : base(channel, driveNode)
        {
            DriveId = driveId;
            ApFileId = apFileId;
        }

        public int DriveId { get; }

        public int ApFileId { get; }
    }

    public class ProgramFileReadMessage : FileReadMessage { public ProgramFileReadMessage(int channel, int driveNode, int result, byte[] content) : base(channel, driveNode, result, content) { } }

    public class ProgramFileWritingRequestMessage : DriveMessage
    {
        public ProgramFileWritingRequestMessage(int channel, int driveNode, int driveId, int apFileId, byte[] data) : base(channel, driveNode)
        {
            DriveId = driveId;
            ApFileId = apFileId;
            Data = data;
        }

        public int DriveId { get; }

        public int ApFileId { get; }

        public byte[] Data { get; }
    }

    public class ProgramFileWrittenMessage : DriveMessage
    {
        public ProgramFileWrittenMessage(int channel, int driveNode, int result) : base(channel, driveNode)
        {
            Result = result;
        }

        public int Result { get; }
    }
}

namespace Dravevio.NextGenAP.Core.Messages.DriveConnection
{
    public class UnsupportedDriveMessage : DriveMessage { public UnsupportedDriveMessage(int channel, int driveNode) : base(channel, driveNode) { } }
    public class DriveDisconnectedMessage : DriveMessage { public DriveDisconnectedMessage(int channel, int driveNode) : base(channel, driveNode) { } }

    public class DriveConnectedMessage : DriveMessage
    {
        public DriveConnectedMessage(string driveName, int channel, int driveNode, uint apEngineVersion, uint? driveType, bool autoConnected) : base(channel, driveNode)
        {
            DriveName = driveName;
            ApEngineVersion = apEngineVersion;
            DriveType = driveType;
            AutoConnected = autoConnected;
        }

        public string DriveName { get; }

        public uint ApEngineVersion { get; }

        public uint? DriveType { get; }

        public bool AutoConnected { get; }

        public DriveProperties DriveProperties { get; set; }
    }

    public class DriveWritingLockMessage : DriveMessage
    {
        public DriveWritingLockMessage(int channel, int driveNode, bool canWrite) : base(channel, driveNode)
        {
            CanWrite = canWrite;
        }

        public bool CanWrite { get; }
    }
}

namespace Dravevio.NextGenAP.Core.Messages.Parameters
{
    public class ParameterSelectionWindowRequestMessage : DriveMessage
    {
        public ParameterSelectionWindowRequestMessage(int channel, int driveNode, bool bitVisible, bool isFilteringOn, Type type, ParameterDTO currentAddress) : base(channel, driveNode)
        {
            BitVisible = bitVisible;
            IsFilteringOn = isFilteringOn;
            Type = type;
            CurrentAddress = currentAddress;
        }

        public bool BitVisible { get; }

        public bool IsFilteringOn { get; }

        /// <summary>
        /// The type of the value the parameter is for.
        /// </summary>
        public Type Type { get; }

        public ParameterDTO CurrentAddress { get; }
    }

    public class DriveParameterSelectedMessage : DriveMessage
    {
        public DriveParameterSelectedMessage(int channel, int driveNode, ParameterDTO parameter, int? bit, DriveParameterType parameterType) : base(channel, driveNode)
        {
            Parameter = parameter;
            Bit = bit;
            ParameterType = parameterType;
        }

        public ParameterDTO Parameter { get; }

        public int? Bit { get; }

        public DriveParameterType ParameterType { get; }
    }
}
