using System.IO;
using ClientPlatform;
using Xunit;

// The tests share files, a port and the process-wide AppPaths, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalClient.Tests
{
    /// <summary>
    /// One data folder for the whole run: Licensing fixes its key path on first use.
    /// </summary>
    public static class TestPaths
    {
        public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calclient-tests-" + System.Guid.NewGuid().ToString("N"))).FullName;

        public static AppPaths Current
        {
            get
            {
                if (AppPaths.CurrentPaths == null)
                {
                    AppPaths.CurrentPaths = new AppPaths(Root);
                }
                return AppPaths.CurrentPaths;
            }
        }
    }
}
