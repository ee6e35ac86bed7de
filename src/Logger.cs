using System;
using System.Diagnostics;

namespace Up2Date
{
    public static class Logger
    {
        public static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }
    }
}
