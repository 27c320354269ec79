namespace Jalnetia.Merging
{
    public class PatcherSettings
    {
        /// <summary>
        /// If dry run is on, then no actual changes will be made to files (used for debugging
        /// the patcher)
        /// </summary>
        public bool DryRun { get; set; }
    }

    public class PatcherResults
    {
        public PatcherResults()
        {
            this.Succeeded = true;
        }

        public PatcherResults(bool succeeded)
        {
            this.Succeeded = succeeded;
        }

        public bool Succeeded { get; set; }
    }
}
