/*
 * A serializable pair of public fields holding a JSON string and its signature.
 */
using System;

[Serializable]
public class JsonAndroidPayload
{
    public string json;
    public string signature;
}
