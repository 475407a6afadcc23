/*
 * Carries one error text as a serializable data contract for failed Web API calls.
 */
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Ошибка вызова WebAPI метода
    /// </summary>
    [DataContract]
    public struct RestApiErrorMessage
    {
        [DataMember]
        public string Error;

        public RestApiErrorMessage(string message)
        {
            Error = message;
        }
    }
}
