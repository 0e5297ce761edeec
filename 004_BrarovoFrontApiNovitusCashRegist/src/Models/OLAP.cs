/*
 * Holds a NIP and a document type as read-only values and serializes them to JSON; instances come
 * from Create or from Newtonsoft.Json through the private constructor.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Models
{
    internal class OLAP
    {
        /// <summary>
        /// Конструктор, использующийся Newtonsoft.Json при десериализации (даже если он приватный)
        /// </summary>
        [JsonConstructor]
        private OLAP(string nIP, string typeDocument)
        {
            NIP = nIP;
            TypeDocument = typeDocument;
        }

        [JsonProperty("NIP")]
        internal string NIP { get; private set; }

        [JsonProperty("TypeDocument")]
        internal string TypeDocument { get; private set; }


        internal static OLAP Create(string nIP, string typeDocument)
        {
            return new OLAP(nIP , typeDocument);
        }

        #region *** Служебные методы ***

        [UsedImplicitly]
        public override string ToString()
        {
            // JsonProperty makes the internal properties serialize, so the result looks like
            // {"NIP":"1234567890","TypeDocument":"..."}.
            return JsonConvert.SerializeObject(this);
        }

        #endregion
    }
}
