/*
 * Records whether a login (pairing) with the terminal succeeded and wakes a waiting thread through
 * a SemaphoreSlim set by SetSemaphoreSlim. Each of the three callbacks writes loginResult and then
 * calls Release once. Only OnSuccess sets it to true. SetSemaphoreSlim must be called before any
 * result arrives, because Release is called without a null check.
 */
using MelveDex.Engine.Domain.Services;
using System;
using System.Threading;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    class LoginResultListener : ILoginResultListener
    {
        SemaphoreSlim signal;
        /// <summary>
        /// Every outcome overwrites this flag, so after a release it reflects the latest login
        /// attempt.
        /// </summary>
        public bool loginResult = false;
        public void SetSemaphoreSlim(SemaphoreSlim signal){
            this.signal = signal;
        }

        public void OnSuccess(LoginResult result){
            Logger.Log(LoggingLevel.Information, "LoginResultListener.OnSuccess");
            String manufacturer = result.TerminalSoftwareManufacturer;
            String softwareName = result.TerminalSoftwareName;
            String softwareVersion = result.TerminalSoftwareVersion;
            String serialNumber = result.TerminalSerialNumber;
            String capabilities = result.TerminalCapabilities;
            TerminalGlobalStatusType globalStatus = result.TerminalGlobalStatus;
            Logger.Log(LoggingLevel.Normal, "Pairing successfull: ");
            Logger.Log(LoggingLevel.Normal,"TerminalGlobalStatus: " + globalStatus.ToString());
            loginResult = true;
            // The flag is set before Release so the woken thread sees true.
            signal.Release();
        }

        public void OnFailure(LoginFailureResult result){
            Logger.Log(LoggingLevel.Information, "LoginResultListener.OnFailure");
            FailureErrorType error = result.Error;
            String reason = result.AdditionalReason;
            Logger.Log(LoggingLevel.Error, "Pairing Failed Error: " + error.ToString());
            Logger.Log(LoggingLevel.Error, "Pairing Failed, additionalReason: " + reason);
            loginResult = false;
            signal.Release();
           
        }

        public void OnTimeout(TimeoutReason reason){
            Logger.Log(LoggingLevel.Information, "LoginResultListener.OnTimeout");
            loginResult = false;
            signal.Release();
        }
    }
}
