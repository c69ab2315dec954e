/*
 * Creates NextGenApModule the way the host does, through the stub Unity container, and checks its
 * serialized window state and the navigation item it registers and renames. Only localization,
 * navigation and the server are registered; the container builds every other service the module
 * base resolves anew.
 */
using System.Linq;
using Core.Lib.Interface;
using Core.Lib.Utils;
using Core.Utils;
using Dravevio.NextGenAP.ComposerModule.Pro;
using Dravevio.Tools.Common.Localization;
using Microsoft.Practices.Unity;
using Xunit;

namespace NextGenAp.Tests
{
    /// <summary>
    /// The module as the host creates it, from a container holding the host's services.
    /// </summary>
    public class NextGenApModuleTests
    {
        /// <summary>
        /// Both CreateModule calls in a test share these, so a second module registers into the
        /// same navigation list.
        /// </summary>
        private readonly Localization localization = new Localization();
        private readonly DriveNavigation navigation = new DriveNavigation();

        public NextGenApModuleTests()
        {
            // Only en and de have a text for NextGenAp, so fr below stands for a language with no
            // translation.
            localization.Add("en", "NextGenAp", "Adaptive programming");
            localization.Add("de", "NextGenAp", "Adaptive Programmierung");
        }

        private NextGenApModule CreateModule()
        {
            // One DriveServer is registered as both IServer and IRepository, so the module's
            // Server and Repository are the same object.
            var server = new DriveServer();
            return new NextGenApModule(new UnityContainer().RegisterInstance(localization).RegisterInstance(navigation)
                .RegisterInstance<IServer>(server).RegisterInstance<IRepository>(server));
        }

        // Under Mono, Initialize stops after registering the navigation item: loading the plug-ins
        // names WPF's Clipboard, and PresentationCore is not there. Only what ran is asserted.
        private static void Initialize(NextGenApModule module)
        {
            // Record.Exception returns any thrown exception instead of failing the test, and it is
            // discarded here.
            Record.Exception(() => module.Initialize());
        }

        [Fact]
        public void WindowStateReadsBackAsTheDrive()
        {
            // The state string for drive (3, 7) must deserialize back to 3 and 7.
            var state = ClassSerializer.Deserialize<NextGenApViewModule>(CreateModule().SerializedStateValue(3, 7));

            Assert.Equal(3, state.DriveChannel);
            Assert.Equal(7, state.DriveNode);
        }

        [Fact]
        public void InitializeRegistersTheTranslatedItemAndNoneWithoutATranslation()
        {
            Initialize(CreateModule());
            var item = Assert.Single(navigation.Items);
            Assert.Equal("NextGenAp", item.Id);
            Assert.Equal("Adaptive programming", item.Text);

            // Still a single item: the second module, under fr, added nothing.
            localization.Language = "fr";
            Initialize(CreateModule());
            Assert.Single(navigation.Items);
        }

        [Fact]
        public void ALanguageChangeRenamesTheItemOnlyWhenTranslated()
        {
            Initialize(CreateModule());

            // After Initialize, a language change on the host localization updates the item's text
            // and also sets LocalizationManager's language, and under fr the German text stays.
            localization.Language = "de";
            Assert.Equal("Adaptive Programmierung", navigation.Items.Single().Text);
            Assert.Equal("de", LocalizationManager.Language);

            localization.Language = "fr";
            Assert.Equal("Adaptive Programmierung", navigation.Items.Single().Text);
            Assert.Equal("fr", LocalizationManager.Language);
        }
    }
}
