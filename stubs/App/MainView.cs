// Stand-in for the AP editor's view (Dravevio.NextGenAP.App), another assembly of the AP product
// and a WPF control there. It is exported to MEF as the IView that the module opens for a drive;
// the editor itself and its program are not rebuilt.
using System;
using System.ComponentModel.Composition;
using Core.Lib.Events;
using Core.Lib.Interface;

namespace Dravevio.NextGenAP.App.Views
{
    [Export(typeof(IView))]
    public class MainView : IView
    {
        private bool isActive;

        public event EventHandler<ContentActiveEventArgs> ActivityChanged;

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    ActivityChanged?.Invoke(this, new ContentActiveEventArgs(value));
                }
            }
        }

        public string ModuleName { get; set; }

        public Func<object> ReconnectDataSource { get; set; }

        public Func<object> Dispose { get; set; }

        /// <summary>
        /// Saves the editor's open program; the stand-in holds none, so there is nothing to write.
        /// </summary>
        public void SaveFile()
        {
        }
    }
}
