/*
 * Contract to register a NIP button, which returns an IDisposable, and to enable or disable it
 * through an operation service.
 */
using System;
using JetBrains.Annotations;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Models;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface
{
    [UsedImplicitly]
    internal interface IButtonToPaymentScreen
    {
        IDisposable RegisterNipButton();

        void SetDisabled(IOperationService os);

        void SetEnabled(IOperationService os);
    }
}
