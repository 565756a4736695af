using System.Collections.Generic;
using Xunit;

namespace Geometry.Tests
{
    public class UndoTests
    {
        // The main window's undo history: an edit's batch is opened on the document's Changed and
        // closed on its Updated, each change inside records itself in a group of its own, and a
        // replayed change records its reverse on the other stack the same way (MainWindow4.SceneTree.cs).
        [Fact]
        public void UndoAndRedoReplayTheLastBatchOnly()
        {
            UndoManager history = new UndoManager();
            List<string> undone = new List<string>();
            List<string> redone = new List<string>();
            history.AddUndoRequested(entry => Replay(history, entry, undone));
            history.AddRedoRequested(entry => Replay(history, entry, redone));
            history.SetEnabled(true);

            Edit(history, "a");
            Edit(history, "b", "c");

            history.Undo();
            Assert.Equal(new[] { "c", "b" }, undone);
            Assert.True(history.CanUndo());
            Assert.True(history.CanRedo());

            history.Redo();
            Assert.Equal(new[] { "b", "c" }, redone);
            Assert.False(history.CanRedo());

            undone.Clear();
            history.Undo();
            Assert.Equal(new[] { "c", "b" }, undone);
        }

        private static void Edit(UndoManager history, params string[] changes)
        {
            history.BeginBatch();
            foreach (string change in changes)
                Record(history, change);
            history.EndBatch();
        }

        private static void Record(UndoManager history, string change)
        {
            history.BeginGroup();
            history.RecordGroup(1, change);
            history.SetDescription(null);
            history.EndGroup();
        }

        private static void Replay(UndoManager history, UndoEntry entry, List<string> replayed)
        {
            if (entry.GetAction() != 1)
                return;
            replayed.Add((string)entry.GetData());
            Record(history, (string)entry.GetData());
        }
    }
}
