// Stand-in for the maker's Ixtelin.GoogleAnalytics client library, which can't be had here.
using System;

namespace Ixtelin.GoogleAnalytics.Core
{
    public class SendingHitResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }
}
