using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ZzStartScratch
{
    [Fact]
    public void RoundTrip()
    {
        var json = File.ReadAllText("/work/main/src/StreamingAssets/Library_en.json");
        var data = JsonUtility.FromJson<LibraryData>(json);
        File.WriteAllText("/tmp/start/roundtrip.json", JsonUtility.ToJson(data, true));
    }
}
