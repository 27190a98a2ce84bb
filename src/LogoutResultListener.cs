/*
 * Works like the login listener, but for logout (unpairing). logoutResult becomes true only in
 * OnSuccess and false on failure or timeout. Each outcome then releases the semaphore from
 * SetSemaphoreSlim once.
 */
using MelveDex.Engine.Domain.Services;
using System.Threading;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    class LogoutResultListener : ILogoutResultListener
    {
        SemaphoreSlim signal;
        public bool logoutResult = false;

        public void SetSemaphoreSlim(SemaphoreSlim signal){
            this.signal = signal;
        }

        public void OnSuccess(LogoutResult result){
            Logger.Log(LoggingLevel.Information, "LogoutResultListener.OnSuccess");
            Logger.Log(LoggingLevel.Normal, "UnPairing successfull: ");
            logoutResult = true;
            signal.Release();

        }

        /// <summary>
        /// The failure's error and reason are not logged here; only the flag is cleared.
        /// </summary>
        public void OnFailure(LogoutFailureResult result){
            Logger.Log(LoggingLevel.Information, "LogoutResultListener.OnFailure");
            logoutResult = false;
            signal.Release();
        }
        public void OnTimeout(TimeoutReason reason){
            Logger.Log(LoggingLevel.Information, "LogoutResultListener.OnTimeout");
            logoutResult = false;
            signal.Release();
        }


    }
}
