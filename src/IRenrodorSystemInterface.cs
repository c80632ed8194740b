/*
 * Covers directory existence checks and creation, special-folder and environment-variable lookups,
 * fail-fast termination and a thread sleep given in milliseconds, all behind one interface.
 */
using System;
using System.IO;

namespace TorneLio
{
    /// <summary>
    /// Implement basic system-level functions abstractly.
    /// </summary>
    public interface IRenrodorSystemInterface
    {
        DirectoryInfo CreateDirectory(string path);
        bool DirectoryExists(string dir);
        void EnvironmentFailFast(string message);
        string EnvironmentGetFolderPath(Environment.SpecialFolder folder);
        String EnvironmentExpandEnvironmentVariables(string name);
        void ThreadSleep(int sleepInMs);
    }
}
