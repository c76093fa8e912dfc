// Stand-in for the domain controller's password filter (the password-change notification of the machine's local
// security authority), which hands each changed password to the capture agent (009) and which these machines lack.
// A change is stored as a file in the filter's folder (QC_PASSWORD_FILTER_DIR, default /tmp/qc-password-filter):
// three lines, the object's GUID, its type and its new password (change.sh writes one). The stand-in reads each such
// file once a second, removes it and hands the change to the agent with the file's time.
using System;
using System.IO;
using System.Threading;

namespace PasswordFilterStandIn
{
    public sealed class PasswordFilter : IDisposable
    {
        public static readonly string Folder = Environment.GetEnvironmentVariable("QC_PASSWORD_FILTER_DIR") ?? "/tmp/qc-password-filter";

        private readonly Action<DateTime, Guid, string, string> passwordChanged;
        private readonly Timer timer;

        public PasswordFilter(Action<DateTime, Guid, string, string> passwordChanged)
        {
            this.passwordChanged = passwordChanged;
            Directory.CreateDirectory(Folder);
            timer = new Timer(_ => Deliver(), null, 0, 1000);
        }

        private void Deliver()
        {
            if (!Monitor.TryEnter(timer)) return;
            try
            {
                foreach (var file in Directory.GetFiles(Folder, "*.pwd"))
                {
                    string[] change = File.ReadAllLines(file);
                    DateTime time = File.GetLastWriteTimeUtc(file);
                    File.Delete(file);
                    passwordChanged(time, new Guid(change[0]), change[1], change[2]);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            finally
            {
                Monitor.Exit(timer);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
