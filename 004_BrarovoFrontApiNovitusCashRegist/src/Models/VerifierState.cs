/*
 * Holds an optional total income sum and converts it to and from JSON with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Models
{
    [Serializable]
    internal sealed class VerifierState
    {
        

        #region Свойства и поля

        public decimal? TotalIncomeSum {get;set;}

        #endregion

        #region Публичные методы
        public static string SerializeState(VerifierState verifierState)
        {
            return JsonConvert.SerializeObject(verifierState);
        }

        public static VerifierState DeserializeState(string data)
        {
            // Parsing the JSON text null returns a null state, not an object, so callers must
            // check the result.
            return JsonConvert.DeserializeObject<VerifierState>(data);
        }
        #endregion

    }
}
