using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Service.Project
{
    internal static class GlobalConst
    {
        /// <summary>
        /// The plug-in's name in messages and as the register's device name.
        /// </summary>
        public const string NamePlugin = "NovitusCashRegisterPlugin";

        /// <summary>
        /// How long a message from the plug-in stays on the host's screen.
        /// </summary>
        public static readonly TimeSpan TimeOutMessage = TimeSpan.FromSeconds(10);
    }
}
