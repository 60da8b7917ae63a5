using System.Collections.Generic;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// What the material windows hand on that runs without WPF: the keys a stack file's take-out and a file's edit
    /// post, as the main window's handlers listen for them. The windows' view models, the templates and
    /// EntityMaterial (CheckSupportFile: its FlowDocument field) load WPF types and are not run here.
    /// </summary>
    public class MaterialWindowTests
    {
        /// <summary>Listens as MainWindowViewModel does, under the keys its handlers name.</summary>
        public class Listener
        {
            public readonly EventSweep Sweep = new EventSweep();
            public readonly List<object> TakenOut = new List<object>();
            public int Saves;

            public Listener()
            {
                // Only bus handlers are registered here. The sweep is left in finally by each test
                // so the listener cannot receive in other tests.
                CommunicationProxyAttribute.Construction(this, this.Sweep);
            }

            [CommunicationProxy(CommunicationKeyEnum.CREATE_MATERIAL_WINDOW_FROM_STACKFILE)]
            public void CreateMaterialWindowFromStackFileMessageHandler(object sender, MessageReceiveEventArgs e) => this.TakenOut.Add(e.Parameter);

            [CommunicationProxy(CommunicationKeyEnum.SAVE_MATERIAL_DATA)]
            public void SaveMaterialMessageHandler(object sender, MessageReceiveEventArgs e) => this.Saves++;
        }

        [Fact]
        public void MaterialDroppedOutOfAStackFile_ReachesTheTakeOutHandler()
        {
            var listener = new Listener();
            var material = new object();
            try
            {
                // The take-out is posted as StackFileLeave. The test requires the same object to
                // reach the CREATE_MATERIAL_WINDOW_FROM_STACKFILE handler once.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.StackFileLeave, material);
            }
            finally
            {
                listener.Sweep.LeaveEventListener();
            }

            Assert.Same(material, Assert.Single(listener.TakenOut));
        }

        [Fact]
        public void FileEditedInItsProgram_SavesTheMaterials()
        {
            var listener = new Listener();
            try
            {
                // BEGIN_MODIFIED with no parameter must lead to exactly one SAVE_MATERIAL_DATA
                // delivery.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BEGIN_MODIFIED);
            }
            finally
            {
                listener.Sweep.LeaveEventListener();
            }

            Assert.Equal(1, listener.Saves);
        }
    }
}
