using System;
using System.Linq;
using System.Reflection;
using Security.Tests;

namespace FormDriver
{
    /// <summary>
    /// Logs in as the program does, then runs the named form jobs (every job when none is named) from
    /// HomeForm's buttons, playing each form's page, and prints what each job produced.
    /// Usage (from the repository root): bash start.sh "$PWD/examples/FormDriver/bin/Debug/FormDriver.exe" [job ...]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            FormHarness.Login();
            foreach (MethodInfo job in typeof(Program).Assembly.GetTypes().Where(t => t.Namespace == "Security.FormJobs")
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)).Where(m => args.Length == 0 || args.Contains(m.Name)))
            {
                try
                {
                    Console.WriteLine(job.Name + ": " + job.Invoke(null, null));
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(job.Name + " failed: " + e.InnerException);
                }
            }
        }
    }
}
