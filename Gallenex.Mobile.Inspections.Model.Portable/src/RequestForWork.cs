/*
 * Maps WorkRequest to its own table and data contract name, with a constructor that copies an
 * existing WorkRequest into this type.
 */
using Gallenex.Mobile.Core.Model.Attributes;
using Newtonsoft.Json;
using SQLite;
using System.Runtime.Serialization;

namespace Gallenex.Mobile.Inspections.Model
{
    [Table(nameof(RequestForWork))]
    [JsonObject(MemberSerialization.OptIn), DataContract(Name = "DotNetRequestForWork", Namespace = "")]
    [CreatesUploadTransaction(ClassName = "RequestForWork")]
    public sealed class RequestForWork : WorkRequest
    {
        public RequestForWork(WorkRequest workRequest) : this()
        {
            // Copies every property of the argument's runtime type by reflection. Each of those
            // properties must be writable on this instance, and reference-typed values end up
            // shared rather than cloned.
            foreach (var propInfo in workRequest.GetType().GetProperties())
                propInfo.SetValue(this, propInfo.GetValue(workRequest, null), null);
        }

        public RequestForWork()
        {
        }
    }
}
