/*
 * Checks Commands.FindFile against a fresh temporary tree, where the file sits two folders below
 * the root: it must be found only when subfolders are searched, and a name that is not there gives
 * null. Every test instance gets its own GUID-named root, and Dispose deletes that root
 * recursively.
 */
using System;
using System.IO;
using Xunit;

namespace melriza.Tests
{
    // System Control's background search looks programs up with FindFile.
    public class CommandsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "melriza.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void FindFileSearchesSubfoldersAndReturnsNullWhenAbsent()
        {
            string folder = Path.Combine(root, "Microsoft Office", "Office16");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "WINWORD.EXE");
            // The file only has to exist, so its content is empty.
            File.WriteAllText(file, "");

            Commands commands = new Commands();
            Assert.Equal(file, commands.FindFile(root, "WINWORD.EXE", SearchOption.AllDirectories));
            // TopDirectoryOnly misses the file because it lies in root\Microsoft Office\Office16,
            // not in root itself.
            Assert.Null(commands.FindFile(root, "WINWORD.EXE", SearchOption.TopDirectoryOnly));
            Assert.Null(commands.FindFile(root, "EXCEL.EXE", SearchOption.AllDirectories));
        }
    }
}
