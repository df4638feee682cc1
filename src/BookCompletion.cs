/*
 * Records which chapter IDs of one book have been completed. It is saved as JSON text inside a
 * BinaryFormatter string, in the same way as Settings and PlayerData. PlayerData creates and
 * extends these records, and Validate accepts every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets._CrimeStories._Scripts.Google;
using System.Runtime.Serialization.Formatters.Binary;
using Assets._CrimeStories._Scripts.Model;
using UnityEngine;

[Serializable]
public class BookCompletion : IStreamSerializable<BookCompletion>, IValidation
{
    public string bookID;
    public List<string> chaptersIDs;

    public BookCompletion()
    {

    }

    public BookCompletion Deserialzie(Stream stream)
    {
        var binary = new BinaryFormatter();
        binary.Binder = new StringPayloadBinder();
        return JsonUtility.FromJson<BookCompletion>(binary.Deserialize(stream) as string);
    }

    public Stream Serialize()
    {
        Stream stream = new MemoryStream();
        var binary = new BinaryFormatter();
        binary.Serialize(stream, JsonUtility.ToJson(this));
        return stream;
    }

    public bool Validate()
    {
        return true;
    }
}
