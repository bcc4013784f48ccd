using System;
using System.IO;
using System.Reflection;
using Xunit;

// Every test changes the current directory, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts in a new temporary directory, where each Windows path of the code is one folder
    // or file name.
    public abstract class Workspace : IDisposable
    {
        private readonly string _previous = Directory.GetCurrentDirectory();

        protected Workspace()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        }

        public void Dispose()
        {
            var dir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(dir, true);
        }

        // Calls a private static method of a program's Program class, as its Main would.
        protected static void Run(string program, string method, params object[] args)
        {
            Assembly.Load(program).GetType(program + ".Program").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
    }
}
