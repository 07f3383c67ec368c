using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace SMCommon
{
    /// <summary>Sends messages to the main program over its named pipe.</summary>
    public static class MessengerClient
    {
        public const string PipeName = "talnenia.SystemMechanic.Messenger";

        /// <summary>
        /// Sends one message, waiting up to timeoutMs for the program (which may have just started)
        /// to serve the pipe. Returns false when nobody took it in that time.
        /// </summary>
        public static bool SendMessage(string message, int timeoutMs)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    pipe.Connect(timeoutMs);
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                    return true;
                }
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                return false;
            }
        }
    }
}
