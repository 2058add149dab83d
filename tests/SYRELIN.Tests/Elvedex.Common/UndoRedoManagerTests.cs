/*
 * Drives the process-wide undo/redo manager through a property whose setter pushes its old value,
 * with itself as the undo action. Each test clears the shared instance first and runs in one named
 * collection, so steps from other tests do not reach its stacks.
 */
using Elvedex.SYRELIN.UndoRedoManager;
using Xunit;

namespace SYRELIN.Tests.ElvedexCommon
{
    [Collection("UndoRedoManager")]
    public class UndoRedoManagerTests
    {
        /// <summary>
        /// A property as the view models write it: the old value is pushed with the setter as the
        /// undo action.
        /// </summary>
        private class Item
        {
            private int _value;

            public int Value
            {
                get => _value;
                set
                {
                    // The old value is pushed before the field changes, so an undo calls this
                    // setter with the value it held before.
                    UndoRedoManager.Instance().Push(x => Value = x, _value, "Value");
                    _value = value;
                }
            }
        }

        private static UndoRedoManager Manager()
        {
            // Clearing first drops any steps left in the singleton by earlier tests.
            UndoRedoManager.Instance().Clear();
            return UndoRedoManager.Instance();
        }

        [Fact]
        public void ATransactionOfSeveralChangesUndoesAndRedoesAsOneStep()
        {
            var manager = Manager();
            var first = new Item();
            var second = new Item();
            first.Value = 1;

            using (new UndoTransaction("Indent"))
            {
                first.Value = 2;
                first.Value = 3;
                second.Value = 7;
            }

            // The three pushes inside the transaction (old values 1 and 2 of first, 0 of second)
            // undo as one step. First goes back to 1, its value before the transaction, and second
            // goes back to 0.
            manager.Undo();
            Assert.Equal(1, first.Value);
            Assert.Equal(0, second.Value);

            manager.Redo();
            Assert.Equal(3, first.Value);
            Assert.Equal(7, second.Value);
            Assert.False(manager.CanRedo);

            manager.Undo();
            manager.Undo();
            Assert.Equal(0, first.Value);
            Assert.False(manager.CanUndo);
        }

        [Fact]
        public void ANewChangeAfterUndoClearsTheRedoList()
        {
            var manager = Manager();
            var item = new Item();
            item.Value = 1;
            item.Value = 2;

            manager.Undo();
            Assert.True(manager.CanRedo);

            // Old value 1 is pushed and the redo list is emptied, so the next undo returns to 1.
            item.Value = 5;
            Assert.False(manager.CanRedo);
            manager.Undo();
            Assert.Equal(1, item.Value);
        }

        [Fact]
        public void ChangesMadeWhileIgnorePushIsSetLeaveNoStep()
        {
            var manager = Manager();
            var item = new Item();
            manager.IgnorePush = true;
            try
            {
                item.Value = 4;
            }
            finally
            {
                // The flag is reset in finally so the shared manager is not left ignoring pushes
                // for later tests.
                manager.IgnorePush = false;
            }

            Assert.False(manager.CanUndo);
        }
    }
}
