/*
 * Tests the uninstall report against the Backend helper, which becomes the process's proxy. One
 * test catches the POST and checks that the serial number travels only as base64 ciphertext; the
 * other points the proxy at a port nothing listens on and checks that the call comes back within
 * twenty seconds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using talnenia.InstallerCommon;
using Tests.Helpers;
using Xunit;

namespace Tests.InstallerCommon
{
    public class TelemetryTests
    {
        [Fact]
        public void RecordUninstallEvent_posts_the_encrypted_report_to_the_uninstall_service()
        {
            using (var backend = new Backend())
            {
                Telemetry.RecordUninstallEvent("SERIAL-12345");

                Assert.True(backend.Requests.TryTake(out var request, 5000));
                Assert.Equal("POST", request.Method);
                Assert.Equal("/__svc/sbv/Uninstall.ashx", request.Path);
                Assert.Equal("application/json", request.ContentType);
                string body = Encoding.ASCII.GetString(request.Body);
                Assert.DoesNotContain("SERIAL-12345", body);
                // Base64 of a 16-byte IV and whole AES blocks.
                byte[] sealedBytes = Convert.FromBase64String(body);
                Assert.Equal(0, sealedBytes.Length % 16);
                // A 16-byte IV plus at least two 16-byte blocks.
                Assert.True(sealedBytes.Length >= 48);
                Assert.NotEqual(body, Telemetry.EncryptString("{\"SerialNumber\":\"SERIAL-12345\"}"));
            }
        }

        [Fact]
        public void RecordUninstallEvent_returns_when_the_service_does_not_answer()
        {
            var previous = WebRequest.DefaultWebProxy;
            // FreePort stops its probe before returning, so nothing listens on this port and each
            // connection is refused.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Backend.FreePort());
            try
            {
                var clock = Stopwatch.StartNew();
                Telemetry.RecordUninstallEvent("SERIAL-12345");
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20));
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later tests on the
                // dead proxy.
                WebRequest.DefaultWebProxy = previous;
            }
        }
    }
}
