/*
 * Writes each message to both the console and the given log writer.
 */
using System;
using System.IO;

namespace Updater
{
    public abstract class Logger
    {
        protected static void WL( StreamWriter sw, string text )
        {
            Console.WriteLine(text);
            sw.WriteLine(text);
        }
    }
}
