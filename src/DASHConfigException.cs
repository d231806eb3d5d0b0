/*
 * An exception that carries a numeric error code along with its message. Main catches it, traces
 * the message, passes both to the post-run tasks and returns the code as the process exit status.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DASHConfig
{
    [global::System.Serializable()]
    public class DASHConfigException : Exception
    {
        public int _errorcode { get; set; }
        public string _errormessage { get; set; }

        public DASHConfigException(int errorcode, string message) : base(message)
        {
            this._errorcode = errorcode;
            this._errormessage = message;
        }

        /// <summary>
        /// Adds both custom fields to the serialized data, under the keys ErrorCode and
        /// ErrorMessage.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", _errorcode);
            info.AddValue("ErrorMessage", _errormessage);
        }
    }
}
