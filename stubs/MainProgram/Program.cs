// Stand-in for the product's main program, a whole program that is not rebuilt here. It holds the
// program's mutex, serves the messenger pipe and prints each message it receives, until it is
// ended. A second copy that finds the pipe already served exits.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using SMCommon;
using talnenia.Common;

namespace MainProgram
{
    public static class Program
    {
        public static void Main()
        {
            using (var mutex = new Mutex(true, CommonUtil.AppMutexName, out bool createdNew))
            {
                if (!createdNew)
                {
                    return;
                }
                // A named mutex is not seen across processes under Mono: an empty connection tells
                // whether another copy already serves the pipe.
                if (MessengerClient.SendMessage(string.Empty, 200))
                {
                    Console.WriteLine("The messenger pipe is already served; exiting.");
                    return;
                }
                Console.WriteLine("Main program running; waiting for messages.");
                while (true)
                {
                    using (var pipe = new NamedPipeServerStream(MessengerClient.PipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        string message = new StreamReader(pipe).ReadToEnd();
                        if (message.Length > 0)
                        {
                            Console.WriteLine("Message received: " + message);
                        }
                    }
                }
            }
        }
    }
}
