// Stand-in for Microsoft.AppCenter.Analytics, an online analytics service that is not rebuilt
// here: events are accepted and dropped.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
