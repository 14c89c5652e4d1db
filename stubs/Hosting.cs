// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime.Hosting), which Mono does not
// have. SQL Server is not to be had here: this persistence service keeps its settings and persists
// nothing; instances live in the runtime's memory only.
namespace System.Workflow.Runtime.Hosting
{
    public class SqlWorkflowPersistenceService
    {
        private string _ConnectionString;
        private bool _UnloadOnIdle;
        private TimeSpan _InstanceOwnershipDuration;
        private TimeSpan _LoadingInterval;

        public SqlWorkflowPersistenceService(string connectionString, bool unloadOnIdle, TimeSpan instanceOwnershipDuration, TimeSpan loadingInterval)
        {
            _ConnectionString = connectionString;
            _UnloadOnIdle = unloadOnIdle;
            _InstanceOwnershipDuration = instanceOwnershipDuration;
            _LoadingInterval = loadingInterval;
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
        }

        public bool UnloadOnIdle
        {
            get { return _UnloadOnIdle; }
        }

        public TimeSpan InstanceOwnershipDuration
        {
            get { return _InstanceOwnershipDuration; }
        }

        public TimeSpan LoadingInterval
        {
            get { return _LoadingInterval; }
        }
    }
}
