/*
 * Tests the WSC launcher, which sends a display message to the main program over a named pipe and
 * starts that program when its single-instance mutex is free, plus the CommonUtil and
 * MessengerClient helpers it uses. Each WSCTests test puts a shell script in the main program's
 * place beside the WSC assembly; the script only creates a '.started' mark, so the tests can see
 * whether a launch happened. ServeOneMessage plays the running program's pipe server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using SMCommon;
using talnenia.Common;
using Xunit;

namespace Tests.WSC
{
    public class WSCTests : IDisposable
    {
        // A program in the main program's place beside WSC: it only leaves a mark that it ran.
        private readonly string mainProgram = Path.Combine(Path.GetDirectoryName(typeof(global::WSC.Program).Assembly.Location), TalneniaFolderPaths.SystemMechanicExecutableName);
        /// <summary>
        /// The script's touch "$0.started" writes to this same path.
        /// </summary>
        private string Mark => mainProgram + ".started";

        public WSCTests()
        {
            // chmod makes the script executable, and deleting the mark clears anything left from
            // an earlier run.
            File.WriteAllText(mainProgram, "#!/bin/sh\ntouch \"$0.started\"\n");
            Process.Start("chmod", "+x \"" + mainProgram + "\"").WaitForExit();
            File.Delete(Mark);
        }

        public void Dispose()
        {
            File.Delete(mainProgram);
            File.Delete(Mark);
        }

        private static Task<string> ServeOneMessage()
        {
            // The server is created before Task.Run, so the pipe exists before Main runs;
            // ReadToEnd returns once the client closes its end.
            var server = new NamedPipeServerStream(MessengerClient.PipeName, PipeDirection.In);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    return new StreamReader(server).ReadToEnd();
                }
            });
        }

        [Fact]
        public void Main_sends_AVDisplaySS_to_the_running_program_and_starts_nothing()
        {
            // Holding the application mutex makes WSC treat the main program as already running.
            using (var held = new Mutex(true, CommonUtil.AppMutexName))
            {
                var received = ServeOneMessage();

                global::WSC.Program.Main(new string[0]);

                Assert.True(received.Wait(5000));
                Assert.Equal(SMConstants.AVDisplaySS, received.Result);
                // Gives a wrongly started script time to leave its mark before its absence is
                // asserted.
                Thread.Sleep(500);
                Assert.False(File.Exists(Mark));
                // Released by this thread, which owns the mutex, before the using block disposes
                // it.
                held.ReleaseMutex();
            }
        }

        [Fact]
        public void Main_starts_the_program_when_it_is_not_running_then_sends_the_message()
        {
            var received = ServeOneMessage();

            global::WSC.Program.Main(new string[0]);

            Assert.True(received.Wait(5000));
            Assert.Equal(SMConstants.AVDisplaySS, received.Result);
            // Polls up to 50 times at 100 ms, about 5 seconds, for the started script's mark.
            for (int i = 0; i < 50 && !File.Exists(Mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(Mark));
            // WSC gave the mutex back for the program it started.
            Assert.False(CommonUtil.IsAppRunning());
            // Releases the mutex that the IsAppRunning check above took, so later tests find it
            // free.
            CommonUtil.CloseCurrentMutex();
        }
    }

    public class CommonUtilTests
    {
        [Fact]
        public void IsAppRunning_takes_the_mutex_until_CloseCurrentMutex_gives_it_back()
        {
            // The first call takes the mutex and reports false; the second finds it held and
            // reports true.
            Assert.False(CommonUtil.IsAppRunning());
            Assert.True(CommonUtil.IsAppRunning());
            CommonUtil.CloseCurrentMutex();
            Assert.False(CommonUtil.IsAppRunning());
            CommonUtil.CloseCurrentMutex();
        }

        [Fact]
        public void ExecuteProcess_returns_the_exit_code_or_minus_one_when_it_cannot_start()
        {
            // The exit code 3 comes back from the shell; a program that cannot start gives -1
            // instead.
            Assert.Equal(3, CommonUtil.ExecuteProcess("/bin/sh", "-c \"exit 3\"", true, 1));
            Assert.Equal(-1, CommonUtil.ExecuteProcess("/no/such/program", "", true, 1));
        }
    }

    public class MessengerClientTests
    {
        [Fact]
        public void SendMessage_gives_up_after_the_timeout_when_nobody_serves_the_pipe()
        {
            var clock = Stopwatch.StartNew();
            // With no server the call fails, and the elapsed time of 400 to 5000 ms shows it
            // waited about the full timeout.
            Assert.False(MessengerClient.SendMessage("hello", 500));
            Assert.InRange(clock.ElapsedMilliseconds, 400, 5000);
        }

        [Fact]
        public void SendMessage_waits_for_a_program_that_starts_listening_late()
        {
            string received = null;
            var late = Task.Run(() =>
            {
                // The server appears only after 700 ms, well within the 5000 ms timeout, so
                // SendMessage must keep waiting for the pipe.
                Thread.Sleep(700);
                using (var server = new NamedPipeServerStream(MessengerClient.PipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    received = new StreamReader(server).ReadToEnd();
                }
            });

            Assert.True(MessengerClient.SendMessage("hello", 5000));
            // Waiting for the server task makes sure it has finished reading before received is
            // checked.
            Assert.True(late.Wait(5000));
            Assert.Equal("hello", received);
        }
    }
}
