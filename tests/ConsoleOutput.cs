using System;
using System.IO;
using Xunit;

// The tests read what the code prints to Console, so none of them may run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZipReader.Tests
{
    static class ConsoleOutput
    {
        public static string Capture(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString();
        }
    }
}
