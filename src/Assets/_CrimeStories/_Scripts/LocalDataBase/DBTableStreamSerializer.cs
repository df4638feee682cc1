/*
 * Stores IStreamSerializable objects as binary blobs by delegating to a DBTableBlob built over the
 * given command. Add copies the object's serialized stream into a byte array for the blob table.
 * Get turns the stored bytes back into an object through a fresh T. All rebuilds every entry by
 * fetching each ID from AllID in turn.
 */
using Assets._CrimeStories._Scripts.Model;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    internal class DBTableStreamSerializer<T> : IDBTable<T, string> where T: IStreamSerializable<T>, new()
    {
        public DBTableStreamSerializer(IDbCommand command)
        {
            Table = new DBTableBlob(command);
        }

        private DBTableBlob Table { get; set; }

        public bool Contains(string id)
        {
            return Table.Contains(id);
        }

        public void Add(T obj, string id)
        {
            using (var serializer = obj.Serialize())
            {
                // Rewinds the stream returned by Serialize so the copy starts at the first byte
                // rather than where writing stopped.
                serializer.Position = 0;

                byte[] buffer = new byte[0x4000];
                using (var blobStream = new MemoryStream())
                {
                    int len;
                    // Copies in 16 KB chunks until Read returns 0. For example, a 40,000-byte
                    // stream is read as 16384, 16384 and then 7232 bytes.
                    while ((len = serializer.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        blobStream.Write(buffer, 0, len);
                    }

                    blobStream.Position = 0;
                    Table.Add(blobStream.ToArray(), id);
                }
            }
        }

        public List<T> All()
        {
            var res = new List<T>();

            foreach (var id in AllID())
            {
                res.Add(Get(id));
            }

            return res;
        }

        public T Get(string id)
        {
            var val = Table.Get(id);
            if(val == null)
            {
                return default(T);
            }

            return ReadFromBuffer(val);
        }

        private T ReadFromBuffer(byte[] buffer)
        {
            using (var serializer = new MemoryStream(buffer))
            {
                var result = new T();
                try
                {
                    return result.Deserialzie(serializer);
                }
                catch
                {
                    return default(T);
                }
            }
        }

        public void Remove(string id)
        {
            Table.Remove(id);
        }

        public List<string> AllID()
        {
            return Table.AllID();
        }

        public void Clear()
        {
            Table.Clear();
        }
    }
}
