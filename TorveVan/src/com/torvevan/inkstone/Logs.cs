/*
 * Writes log messages to standard output through Console.WriteLine.
 */
using System;

namespace com.torvevan.inkstone
{
    //日志输出
    public static class Logs
    {
        public static void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
