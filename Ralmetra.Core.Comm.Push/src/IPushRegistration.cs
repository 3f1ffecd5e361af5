/*
 * Declares the result of a device push registration and the disposable service that registers a
 * PushRegistration, synchronously or asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Ralmetra.Core.Comm.Push
{
    public class PushRegistrationResponse
    {
        /// <summary>
        /// Only Success is set here; Message and IsMaintenance stay null and false until assigned.
        /// </summary>
        public PushRegistrationResponse(bool success)
        {
            Success = success;
        }

        public bool Success { get; set; }
        public string Message { get; set; }
        public bool IsMaintenance { get; set; }
    }

    public interface IPushRegistration : IDisposable
    {
        PushRegistrationResponse Register(PushRegistration data);
        Task<PushRegistrationResponse> RegisterAsync(PushRegistration data);
    }
}
