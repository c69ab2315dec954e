/*
 * Checks that DriveDictionary finds a view by its two drive numbers and a drive item by window
 * Guid. xUnit builds a new instance for each test, so every test starts from just the two views
 * added here, at (1, 1) and (1, 2), each with its own window.
 */
using System;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.ComposerModule.Pro;
using Xunit;

namespace NextGenAp.Tests
{
    public class DriveDictionaryTests
    {
        private readonly DriveDictionary dictionary = new DriveDictionary();
        private readonly MainView first = new MainView();
        private readonly MainView second = new MainView();
        private readonly Guid firstWindow = Guid.NewGuid();
        private readonly Guid secondWindow = Guid.NewGuid();

        public DriveDictionaryTests()
        {
            dictionary.AddView(1, 1, firstWindow, first);
            dictionary.AddView(1, 2, secondWindow, second);
        }

        [Fact]
        public void ViewsAreFoundByDriveAndWindowAndASecondAddForADriveIsDropped()
        {
            var duplicateWindow = Guid.NewGuid();
            // A second add at (1, 1) must be ignored: the first view stays there and the new
            // window gets no drive item.
            dictionary.AddView(1, 1, duplicateWindow, new MainView());

            Assert.Same(first, dictionary.GetView(1, 1));
            Assert.Same(second, dictionary.GetView(1, 2));
            Assert.Null(dictionary.GetView(2, 1));
            Assert.NotNull(dictionary.GetDriveItem(firstWindow));
            Assert.NotSame(dictionary.GetDriveItem(firstWindow), dictionary.GetDriveItem(secondWindow));
            Assert.Null(dictionary.GetDriveItem(duplicateWindow));
        }

        [Fact]
        public void RemovingTakesOutJustThatEntry()
        {
            // Removing an absent pair or an unknown window must not throw and must leave both
            // entries in place.
            dictionary.RemoveView(2, 1);
            dictionary.RemoveView(Guid.NewGuid());
            Assert.Same(first, dictionary.GetView(1, 1));
            Assert.Same(second, dictionary.GetView(1, 2));

            // Removing by pair also drops that window's lookup, and removing by window drops the
            // pair's lookup.
            dictionary.RemoveView(1, 1);
            Assert.Null(dictionary.GetView(1, 1));
            Assert.Null(dictionary.GetDriveItem(firstWindow));
            Assert.Same(second, dictionary.GetView(1, 2));

            dictionary.RemoveView(secondWindow);
            Assert.Null(dictionary.GetView(1, 2));
        }
    }
}
