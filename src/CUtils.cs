using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CUtils
{
    /// <summary>
    /// The text of the resource at path, or null where there is none.
    /// </summary>
    public static string ReadFileContent(string path)
    {
        var asset = Resources.Load<TextAsset>(path);
        return asset == null ? null : asset.text;
    }

    public static List<T> GetList<T>(List<T> list, int[] indexes)
    {
        return indexes.Select(i => list[i]).ToList();
    }

    public static T GetRandom<T>(T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static double GetCurrentTime()
    {
        return (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;
    }
}
