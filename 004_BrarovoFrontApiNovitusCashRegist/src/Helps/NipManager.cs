/*
 * Checks NIP strings and keeps one per order in an IMemoryCache keyed by the order's Guid. SetNip
 * runs IsNipValid again and throws ArgumentException, so every stored value is at least 10
 * characters long and all digits. GetNip returns an empty string when nothing is stored, and
 * HaveNip treats a stored empty value as absent. CleanNip removes the entry, and Dispose disposes
 * the cache given to the constructor, logging any failure instead of throwing it.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Interface;
using Microsoft.Extensions.Caching.Memory;
using Brarovo.Front.Api.NovitusCashRegisterPlugin.Properties;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Helps
{
    internal class NipManager : IDisposable, INipManager
    
    {
        private readonly IMemoryCache _memoryCache;
        private readonly ILog _log;
        private readonly int _minLengthNip;

        public NipManager(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
            _log = PluginContext.Log;


            // NIP должен состоять минимум из 10 цифр.
            _minLengthNip = 10;
        }

        #region Public methods
        public bool IsNipValid(string nip, out string error)
        {
            _log.StartMethod($"nip is{nip}");

            error = string.Empty;

            // nip must not be null, since its Length is read directly; for example "123456789" (9
            // characters) fails here with the formatted length message.
            if (nip.Length < _minLengthNip)
            {
                error = string.Format(PluginResources.InvalidNIPLength, _minLengthNip);

                _log.FinishMethod(
                    $"false: The length should be at least {_minLengthNip} characters");
                return false;
            }

            // Example: "123-456-78-90" is 13 characters long and passes the length check, but
            // fails here because of the dashes; char.IsDigit also accepts Unicode decimal digits
            // outside 0-9.
            if (nip.All(char.IsDigit) == false)
            {
                error = PluginResources.InvalidNIPDigits;

                _log.FinishMethod("false: Invalid NIP. It must contain digits only");
                return false;
            }

            _log.FinishMethod("True");
            return true;
        }

        public void SetNip(Guid orderId, string nip)
        {
            _log.StartMethod($"orderId {orderId}, nip {nip}");

            if (!IsNipValid(nip, out var error))
            {
                _log.DebugError("Invalid NIP");
                throw new ArgumentException(error);
            }

            // Entries are set without expiration options here, so they stay until CleanNip or the
            // cache drops them.
            SetNipToMemoryCache(orderId, nip);
            _log.FinishMethod();
        }

        public string GetNip(Guid orderId)
        {
            _log.StartMethod($"orderId {orderId}");

            var nip = GetNipFromMemoryCache(orderId);
            _log.FinishMethod($"nip {nip}");
            return nip;
        }

        public bool HaveNip(Guid orderId)
        {
            _log.StartMethod($"orderId {orderId}");

            var haveNip = HasNip(orderId);
            _log.FinishMethod($"haveNip {haveNip}");

            return haveNip;
        }

        public void CleanNip(Guid orderId)
        {
            _log.StartMethod($"orderId {orderId}");
            // Removing a key that was never set does nothing, so repeated cleans are harmless.
            _memoryCache.Remove(orderId);
            _log.FinishMethod();
        }
        #endregion

        #region Private methods

        private void SetNipToMemoryCache(Guid orderId, string nip)
        {
            _log.StartMethod($"orderId {orderId}, nip {nip}");

            _memoryCache.Set(orderId, nip);

            _log.FinishMethod();
        }

        private string GetNipFromMemoryCache(Guid orderId)
        {
            _log.StartMethod($"orderId {orderId}");

            if (_memoryCache.TryGetValue(orderId, out string nip))
            {
                _log.FinishMethod($"nip {nip}");
                // A stored null is returned as an empty string, so callers never receive null.
                return nip ?? string.Empty;
            }
            _log.FinishMethod("nip not found");
            return string.Empty;
        }

        private bool HasNip(Guid orderId)
        {
            _log.StartMethod($"orderId {orderId}");

            // Both a missing entry and an empty stored value give false.
            bool hasNip = _memoryCache.TryGetValue(orderId, out string nip) && !string.IsNullOrEmpty(nip);

            _log.FinishMethod($"hasNip {hasNip}");

            return hasNip;
        }

        public void Dispose()
        {
            try
            {
                // The cache comes from outside, but this manager disposes it, so nothing else
                // should use it afterwards.
                _memoryCache.Dispose();
            }
            catch (Exception e)
            {
                _log.DebugError("Error disposing memory cache", e);
            }
        }
        #endregion
    }
}
