using System;
using System.IO;

namespace Updater
{
    public abstract class USO
    {
        protected static void WL( StreamWriter sw, string text )
        {
            Console.WriteLine(text);
            sw.WriteLine(text);
        }
    }
}
