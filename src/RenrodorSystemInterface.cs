/*
 * Puts static directory, environment and thread calls behind IRenrodorSystemInterface so callers
 * use the interface instead of the statics. Each method passes its argument straight to the
 * matching framework call and returns that call's result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class RenrodorSystemInterface : IRenrodorSystemInterface
    {
        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public bool DirectoryExists(string dir)
        {
            return Directory.Exists(dir);
        }

        /// <summary>
        /// Environment.FailFast ends the process at once, without running pending finally blocks or
        /// finalizers.
        /// </summary>
        public void EnvironmentFailFast(string message)
        {
            Environment.FailFast(message);
        }

        public string EnvironmentGetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        public string EnvironmentExpandEnvironmentVariables(string name)
        {
            return Environment.ExpandEnvironmentVariables(name);
        }

        public void ThreadSleep(int sleepInMs)
        {
            Thread.Sleep(sleepInMs);
        }
    }
}
