/*
 * Restricts BinaryFormatter reading to System.String: any other type name in the stream raises a
 * SerializationException. The Deserialzie methods therefore accept only the JSON string that their
 * Serialize methods write.
 */
using System;
using System.Runtime.Serialization;

namespace Assets._CrimeStories._Scripts.Model
{
    public sealed class StringPayloadBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string).FullName)
            {
                return typeof(string);
            }

            throw new SerializationException(string.Format("Unexpected type {0} in saved data.", typeName));
        }
    }
}
