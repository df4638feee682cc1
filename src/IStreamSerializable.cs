/*
 * Turns a T into a Stream and reads a T back from one.
 */
using System.IO;

public interface IStreamSerializable<T>
{
    Stream Serialize();

    T Deserialzie(Stream stream);
}
