// Stand-in for the maker's Ixtelin.GoogleAnalytics client library, which can't be had here.
using System;
using System.Runtime.CompilerServices;

namespace Ixtelin.GoogleAnalytics
{
    public interface IGALogger
    {
        void Error(Exception ex, string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0);

        void Info(string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0);

        void Warn(Exception ex, string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0);
    }
}
