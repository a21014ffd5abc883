/*
 * Holds two launch settings: a sync mode that starts as SyncMode5.LeaveAsIs, and a custom build
 * version string that stores null as an empty string.
 */
using System.Security.Permissions;

namespace Aras.Innovator
{
    public class IEClientSettings
    {
        private SyncMode5 _syncMode5 = SyncMode5.LeaveAsIs;
		public SyncMode5 RequiredSyncMode5
        {
            get { return _syncMode5; }
            set { _syncMode5 = value; }
        }
        private string _customBuildVersion = "";
        public string CustomBuildVersion
        {
            get { return _customBuildVersion; }
            set
            {
                if (value == null) _customBuildVersion = "";
                else _customBuildVersion = value;
            }
        }
	}
}
