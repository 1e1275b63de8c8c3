using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace NORDARIX.Tests
{
    /// <summary>
    /// Runs a test's body on a thread of its own inside a new network namespace whose only
    /// interface is the loopback, with the broadcast address 255.255.255.255 routed to it: the
    /// sockets that the body opens reach nothing but this machine. Needs root and iproute2.
    /// </summary>
    public static class RedeIsolada
    {
        private const int CLONE_NEWNET = 0x40000000;

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string caminho, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int tipo);

        [DllImport("libc")]
        private static extern int close(int fd);

        public static void Executar(Action corpo)
        {
            string nome = "nordarix-" + Process.GetCurrentProcess().Id;
            Ip("netns add " + nome);
            try
            {
                Ip("-n " + nome + " link set lo up");
                Ip("-n " + nome + " route add 255.255.255.255/32 dev lo");
                ExceptionDispatchInfo erro = null;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        // A namespace joined by one thread holds the sockets that thread creates.
                        int fd = open("/run/netns/" + nome, 0);
                        Assert.Equal(0, setns(fd, CLONE_NEWNET));
                        close(fd);
                        corpo();
                    }
                    catch (Exception e)
                    {
                        erro = ExceptionDispatchInfo.Capture(e);
                    }
                });
                thread.Start();
                thread.Join();
                erro?.Throw();
            }
            finally
            {
                Ip("netns delete " + nome);
            }
        }

        private static void Ip(string argumentos)
        {
            using (Process ip = Process.Start(new ProcessStartInfo("ip", argumentos) { UseShellExecute = false }))
            {
                ip.WaitForExit();
                Assert.Equal(0, ip.ExitCode);
            }
        }
    }
}
