// Stand-in for the Plugin.Fingerprint package (not served here): the device's sensor, answered by the FINGERPRINT setting (unset: no sensor; "accept" or "reject").
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new Sensor();

        class Sensor : IFingerprint
        {
            static string Finger => Environment.GetEnvironmentVariable("FINGERPRINT")?.Trim().ToLowerInvariant();

            /// <summary>
            /// allowAlternativeAuthentication is ignored in this stub, while the real plugin, when
            /// it is true, also counts the device's PIN or passcode as a way to authenticate.
            /// </summary>
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
                Task.FromResult(Finger == "accept" || Finger == "reject");

            // The prompt and the finger's answer are printed; with no sensor nothing is shown.
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                // The cancellation token is ignored in this stub.
                var finger = Finger;
                if (finger == "accept" || finger == "reject")
                    Console.Out.WriteLine($"fingerprint: {authRequestConfig.Title} -> {finger}ed");
                return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = finger == "accept" });
            }
        }
    }
}
