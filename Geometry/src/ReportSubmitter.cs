namespace Geometry
{
    /// <summary>
    /// The online registration check under the names the older main window uses; the check is
    /// KeyBinder's and fails closed the same way.
    /// </summary>
    public class ReportSubmitter : KeyBinder
    {
        public ReportSubmitter(string key, string owner)
            : base(key, owner)
        {
        }

        /// <summary>Starts a new check.</summary>
        public void Cancel()
        {
            Load();
        }

        public bool Submit(string server, string page)
        {
            return Verify(server, page);
        }

        public bool HasWarning()
        {
            return IsRevoked();
        }

        public bool IsCompleted()
        {
            return IsActivated();
        }

        public string GetVersion()
        {
            return GetUpdateInfo();
        }
    }
}
