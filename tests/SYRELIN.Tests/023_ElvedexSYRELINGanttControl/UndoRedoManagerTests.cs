using Elvedex.SYRELIN.UndoRedoManager;
using Xunit;

namespace SYRELIN.Tests.GanttControl
{
    // The manager is one instance for the process, so its tests run one after another.
    [Collection("UndoRedoManager")]
    public class UndoRedoManagerTests
    {
        private string _name = "first";

        // The form the plan's properties use: the setter pushes the old value, so undoing it pushes
        // the value to redo.
        private string Name
        {
            get => _name;
            set
            {
                UndoRedoManager.Instance().Push(x => Name = x, _name);
                _name = value;
            }
        }

        [Fact]
        public void UndoAndRedoGoThroughTheSetters()
        {
            var manager = UndoRedoManager.Instance();
            manager.Clear();
            Name = "second";
            Name = "third";

            Assert.True(manager.Undo());
            Assert.Equal("second", Name);
            Assert.True(manager.Undo());
            Assert.Equal("first", Name);
            Assert.False(manager.Undo());

            Assert.True(manager.Redo());
            Assert.Equal("second", Name);
            Name = "fourth";
            Assert.False(manager.Redo());
        }

        [Fact]
        public void ATransactionIsOneStepAndIgnoredPushesAreNone()
        {
            var manager = UndoRedoManager.Instance();
            manager.Clear();
            using (new UndoTransaction("rename twice"))
            {
                Name = "second";
                Name = "third";
            }
            manager.IgnorePush = true;
            Name = "fourth";
            manager.IgnorePush = false;

            Assert.True(manager.Undo());
            Assert.Equal("first", Name);
            Assert.False(manager.Undo());

            // Redo comes back to the state the undo started from.
            Assert.True(manager.Redo());
            Assert.Equal("fourth", Name);
        }
    }
}
