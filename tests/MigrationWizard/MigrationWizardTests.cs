using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.QuickConnectMigration;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Xunit;

namespace Torritix.QuickConnect.Tests.MigrationWizard
{
    /// <summary>
    /// The migration wizard (035), in the parts that run without WPF: the view models that hold a WizardPage
    /// (MigrationWizardViewModel, the SQL settings view models) do not load under Mono, ReadCodeFile/SaveCodeFile
    /// name QCMessageBox, and MigrationProcessStarter calls a Dispatcher.Invoke overload that Mono's WindowsBase lacks.
    /// </summary>
    public class MigrationWizardTests
    {
        [Theory]
        [InlineData(ContinuousMigrationItem.ItemState.Start, "Importing Users: Getting data…", MigrationMessageType.Information)]
        [InlineData(ContinuousMigrationItem.ItemState.InProgress, "Importing Users: 3 of 10", MigrationMessageType.Information)]
        [InlineData(ContinuousMigrationItem.ItemState.Complete, "Imported Users: 3", MigrationMessageType.Information)]
        [InlineData(ContinuousMigrationItem.ItemState.Error, "Users failed: timeout", MigrationMessageType.Error)]
        public void ProgressRowTellsTheStateOfAnItem(ContinuousMigrationItem.ItemState state, string message, MigrationMessageType type)
        {
            var item = new ContinuousMigrationItem("Users", 10) { CurrentItem = 3, State = state, Error = "timeout" };
            var row = new MigrationItemViewModel(new TextMigrationItem("Migration started", MigrationMessageType.Information));
            row.Modify(item);
            Assert.Equal((message, type), (row.Message, row.MessageType));
        }

        [Fact]
        public void ChoosingAnOptionReportsItsValueOnce()
        {
            var chosen = new List<int>();
            var group = new OptionsGroup<int>(chosen.Add);
            group.AddOption("one", 1);
            group.AddOption("two", 2);
            group.Options[1].IsSelected = true;
            group.Options[1].IsSelected = true;
            group.Options[1].IsSelected = false;
            Assert.Equal(new[] { 2 }, chosen);
            Assert.Same(group.Options[0], group.GetOption(1));
            Assert.Null(group.GetOption(3));
        }

        [Fact]
        public void ErrorTextSkipsRepeatedMessages()
        {
            var ex = new Exception("Outer", new Exception("outer", new Exception("Inner")));
            Assert.Equal("Outer\r\n_____\r\nInner", ExceptionHelper.GetRecursiveExceptionText(ex));
        }
    }
}
