/*
 * Holds one dictionary entry: the channel and drive node identifying a drive, plus its window Guid
 * and view, readable only within this assembly.
 */
using System;
using Core.Lib.Interface;

namespace Dravevio.NextGenAP.ComposerModule.Pro
{
    public class DriveItem
    {
        internal int Channel;

        internal int DriveNode;

        internal Guid WindowGuid;

        internal IView View;

        public DriveItem(int channel, int driveNode, Guid windowGuid, IView view)
        {
            this.Channel = channel;
            this.DriveNode = driveNode;
            this.WindowGuid = windowGuid;
            this.View = view;
        }
    }
}
