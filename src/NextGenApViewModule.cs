#region 'Using Directives'

using System;
#endregion

namespace Dravevio.NextGenAP.ComposerModule.Pro
{
    /// <summary>
    /// Class to write NextGenAp view module properties
    /// </summary>
    [Serializable]
    public class NextGenApViewModule
    {
        /// <summary>
        /// Gets or sets drive channel
        /// </summary>
        public int DriveChannel { get; set; }

        /// <summary>
        /// Gets or sets drive name
        /// </summary>
        public string DriveName { get; set; }

        /// <summary>
        /// Gets or sets drive Node
        /// </summary>
        public int DriveNode { get; set; }
    }
}
