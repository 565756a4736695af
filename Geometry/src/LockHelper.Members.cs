namespace Geometry
{
    // The script panel drives the console under these names: the prompt header, the command
    // handler, the run button (as Enter) and the stop button (back to a fresh header).
    public partial class LockHelper
    {
        public void SetDefaultText(string text)
        {
            Header = text;
        }

        public void AddExecuteHandler(ExecutionHandler handler)
        {
            CommandEntered += handler;
        }

        public void Run()
        {
            ExecuteCommand();
            MoveCaretToEnd();
        }

        public void Stop()
        {
            Reset();
        }
    }
}
