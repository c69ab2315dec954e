/*
 * Keeps a list of drive entries, each pairing a channel and drive node with a window Guid and a
 * view, and finds or removes them by either key. AddView uses GetView to refuse a second entry for
 * the same channel and node, logging an error instead. Guids are not checked for duplicates, so
 * lookup and removal by Guid act only on the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravevio.NextGenAP.ComposerModule.Pro
{
    using global::Core.Lib.BaseClass;
    using global::Core.Lib.Interface;

    /// <summary>
    /// Dictionary to handle AP references.
    /// </summary>
    public class DriveDictionary
    {
        private List<DriveItem> drives;
        public DriveDictionary()
        {
            this.drives = new List<DriveItem>();
        }
        public void AddView(int channel, int driveNode, Guid windowGuid, IView view)
        {
            if (this.GetView(channel, driveNode) == null)
            {
                this.drives.Add(new DriveItem(channel, driveNode, windowGuid, view));
            }
            else
            {
                Logger.Instance.Error("Drive is already in the dictionary!");
            }
        }
        public IView GetView(int channel, int driveNode)
        {
            // Yields null when no entry matches the channel and node.
            return this.drives.Where(d => d.Channel == channel && d.DriveNode == driveNode).Select(view => view.View).FirstOrDefault();
        }
        public DriveItem GetDriveItem(Guid windowGuid)
        {
            return this.drives.Where(v => v.WindowGuid == windowGuid).FirstOrDefault();
        }
        /// <summary>
        /// Removing a pair that is not present does nothing; the Guid overload below behaves the
        /// same way.
        /// </summary>
        public void RemoveView(int channel, int driveNode)
        {
            var driveToRemove = this.drives.FirstOrDefault(d => d.Channel == channel && d.DriveNode == driveNode);
            if (driveToRemove != null)
            {
                this.drives.Remove(driveToRemove);
            }
        }
        public void RemoveView(Guid windowGuid)
        {
            var driveView = this.drives.FirstOrDefault(v => v.WindowGuid == windowGuid);
            if (driveView != null)
            {
                this.drives.Remove(driveView);
            }
        }
    }
}
