/*
 * Gives every test class a fresh temporary working directory and a way to call Program.Main
 * in-process while capturing standard output. Test parallelization is turned off for the whole
 * assembly because the current directory and Console.Out are process-wide, and the tests also
 * share the fixed data folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace okulZili.Tests
{
    /// <summary>
    /// Runs Program.Main in a fresh temporary working directory and captures what it prints.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// CreateTempSubdirectory makes a new uniquely named folder for each test instance, and
        /// Dispose deletes it recursively.
        /// </summary>
        protected readonly string folder = Directory.CreateTempSubdirectory("okulZili").FullName;
        protected const string dataPath = @"C:\Users\Public\Documents\AM01\";

        protected ProgramTest()
        {
            Directory.SetCurrentDirectory(folder);
        }

        public virtual void Dispose()
        {
            // The previous directory is restored before the delete, so the temporary folder is no
            // longer the current one.
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(folder, true);
        }

        protected (int code, string output) run(params string[] args)
        {
            TextWriter previousOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                int code = Program.Main(args);
                return (code, output.ToString());
            }
            finally
            {
                // Console.Out is put back even when Main throws.
                Console.SetOut(previousOut);
            }
        }

        /// <summary>
        /// Fails instead of hanging when the command does not end within the given time.
        /// </summary>
        protected (int code, string output) runWithin(int seconds, params string[] args)
        {
            // Running on a pool thread lets Wait give up after the limit, though the task itself
            // keeps running if it never ends.
            Task<(int code, string output)> task = Task.Run(() => run(args));
            Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "the command did not end");
            return task.Result;
        }
    }
}
