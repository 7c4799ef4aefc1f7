// Stand-in for the cloud publishing service, which cannot be had here: it names this machine as its host;
// publishing to it answers that it is not available (TargetCompiler.Publish).
using System;

namespace TELTATRO.CloudKit.Provider
{
    public class MadCloudServiceProvider
    {
        public CloudProvider MadCloudProvider { get; } = new CloudProvider();
    }

    public class CloudProvider
    {
        public Uri HostPath { get; } = new Uri("http://localhost/");
    }
}
