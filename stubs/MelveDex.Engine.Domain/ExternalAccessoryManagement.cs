// Stand-in for the host engine's accessory contract (MelveDex.Engine.Domain.ExternalAccessoryManagement),
// which cannot be had here: only what the plug-in and the example host use.
using System;

namespace MelveDex.Engine.Domain.ExternalAccessoryManagement
{
    /// <summary>How a plug-in tells the host that its device connected or went away.</summary>
    public delegate void ConnectionStatusChanged(bool connected);

    public class EAException : Exception
    {
        public enum EAErrorCode
        {
            EADeviceUnavailable
        }

        public EAException(EAErrorCode errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public EAErrorCode ErrorCode { get; }
    }
}
