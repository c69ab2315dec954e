// Stand-in for the host program's shared library (Core.Lib): the events it raises, the
// interfaces it hands to modules and its XML serializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Core.Lib.Events;
using Core.Modules.ParameterBrowser.ViewModel;
using Core.Utils;

namespace Core.Lib.Events
{
    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }

    public enum ConnectionEventType
    {
        ConnectionChanged,
        DriveRemoved,
        Refresh
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(int channel, int node, string driveName, bool isConnected, ConnectionEventType eventType)
        {
            Channel = channel;
            Node = node;
            DriveName = driveName;
            IsConnected = isConnected;
            EventType = eventType;
        }

        public int Channel { get; }

        public int Node { get; }

        public string DriveName { get; }

        public bool IsConnected { get; }

        public ConnectionEventType EventType { get; }
    }

    public class ContentActiveEventArgs : EventArgs
    {
        public ContentActiveEventArgs(bool isActive)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; }
    }

    public class DriveNotification
    {
        public bool UserLockStateChanged { get; set; }
    }

    public class DriveNotificationEventArgs : EventArgs
    {
        public DriveNotificationEventArgs(int channel, int node, DriveNotification notification)
        {
            Channel = channel;
            Node = node;
            Notification = notification;
        }

        public int Channel { get; }

        public int Node { get; }

        public DriveNotification Notification { get; }
    }
}

namespace Core.Lib.Interface
{
    public interface IView
    {
        bool IsActive { get; set; }

        string ModuleName { get; set; }

        Func<object> ReconnectDataSource { get; set; }

        Func<object> Dispose { get; set; }

        event EventHandler<ContentActiveEventArgs> ActivityChanged;
    }

    public interface IRepository
    {
        object Load(int channel, int driveNode);
    }

    public interface IServer
    {
        object GetDrive(int channel, int driveNode);

        bool DriveConnected(int channel, int driveNode);

        int GetDeviceInfoData(int channel, int driveNode, DevInfoCode code, out object value, out int length);

        int ReadFile(int channel, int driveNode, int driveId, int fileId, out byte[] content);

        int WriteFile(int channel, int driveNode, int flags, int driveId, int fileId, byte[] content);
    }

    public interface IDriveParameterSource
    {
        DriveProperties DriveProperties { get; }

        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        ParameterViewModel GetParameterViewModel(int group, int index);
    }

    public interface IDeviceDrive
    {
        event EventHandler<DriveNotificationEventArgs> Notification;

        AdaptiveProgram GetAdaptiveProgram();

        IDriveParameterSource GetParameterSource();
    }

    public interface IDriveParameter
    {
        DriveParameterType Type { get; }
    }
}

namespace Core.Lib.Utils
{
    public static class ClassSerializer
    {
        public static string Serialize(object value)
        {
            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        public static T Deserialize<T>(string text)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text));
        }
    }
}
