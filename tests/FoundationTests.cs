/*
 * Covers small shared helpers: save dictionaries turned into bytes and read back, and a stored
 * length that runs past the buffer. It also covers the scene loader's queue, field lookup by
 * alias, a pose restorer, a moving animation and CSV output. The scene and animation tests derive
 * from EngineTest and move time on with Frames; the rest need no engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ByteConversionsTests
{
    [Fact]
    public void SaveDictionaryReadsBackInOrder()
    {
        // A negative int and a string with a non-ASCII letter are included, so the round trip
        // covers the sign and multi-byte characters.
        var ints = new Dictionary<string, ObscuredInt> { { "coins", 1500 }, { "gems", -3 } };
        var lists = new Dictionary<string, List<ObscuredString>> { { "cars", new List<ObscuredString> { "Beetle", "Käfer" } } };
        byte[] intBytes = ByteConversions.GetBytes(ints);
        byte[] listBytes = ByteConversions.GetBytes(lists);

        int bi = 0;
        Dictionary<string, byte[]> readInts = ByteConversions.GetDictionary(intBytes, ref bi);
        // Reading the whole dictionary leaves the index at the end of the buffer, so nothing
        // trails it.
        Assert.Equal(intBytes.Length, bi);
        int coinsAt = 0, gemsAt = 0;
        // Each entry comes back as its own byte array, read from its start with a fresh index.
        Assert.Equal(1500, ByteConversions.ReadInt(readInts["coins"], ref coinsAt));
        Assert.Equal(-3, ByteConversions.ReadInt(readInts["gems"], ref gemsAt));

        bi = 0;
        byte[] cars = ByteConversions.GetDictionary(listBytes, ref bi)["cars"];
        int ci = 0;
        List<ObscuredString> names = ByteConversions.GetStringListFromBytes(cars, ref ci);
        Assert.Equal(new[] { "Beetle", "Käfer" }, names.ConvertAll(n => (string)n));
    }

    [Fact]
    public void LengthPastTheEndFails()
    {
        // Built as the int 1, the int 1, the key byte 'k', then the int 10 with only one byte
        // after it. The stated length reaches past the end, and reading throws rather than
        // returning a short value.
        var bytes = new List<byte>();
        bytes.AddRange(BitConverter.GetBytes(1));
        bytes.AddRange(BitConverter.GetBytes(1));
        bytes.Add((byte)'k');
        bytes.AddRange(BitConverter.GetBytes(10));
        bytes.Add(7);
        int bi = 0;
        Assert.Throws<IndexOutOfRangeException>(() => ByteConversions.GetDictionary(bytes.ToArray(), ref bi));
    }
}

public class AsyncSceneManagerTests : EngineTest
{
    [Fact]
    public void QueuedLoadsAndUnloadsRunOneAtATimeInOrder()
    {
        var log = new List<string>();
        // The builder logs the active scene's name as it builds, and that name is empty in the
        // first assert.
        EngineHost.SceneBuilders["Garage"] = () =>
        {
            log.Add("build Garage, loaded " + SceneManager.GetActiveScene().name);
            new GameObject("GarageCar");
        };
        EngineHost.SceneBuilders["Shop"] = () => log.Add("build Shop");
        SceneManager.sceneUnloaded += s => log.Add("unloaded " + s.name);
        Action<string> finished = name => log.Add("finished " + name);
        // Kept in a variable so the finally block can take it off the static event, which would
        // otherwise outlive this test.
        AsyncSceneManager.OnSceneLoadFinished += finished;
        try
        {
            new GameObject("Loader").AddComponent<AsyncSceneManager>();
            AsyncSceneManager.Instance.AsyncLoad("Garage", AsyncSceneManager.ActionType.LOAD);
            AsyncSceneManager.Instance.AsyncLoad("Shop", AsyncSceneManager.ActionType.LOAD);
            AsyncSceneManager.Instance.AsyncLoad("Garage", AsyncSceneManager.ActionType.UNLOAD);

            // Two frames finish only the first queued load; Shop waits until Garage is done.
            Frames(2);
            Assert.Equal(new[] { "build Garage, loaded ", "finished Garage" }, log);
            Assert.NotNull(GameObject.Find("GarageCar"));

            // The unload runs last, as queued. GarageCar goes with its scene, and the queue ends
            // empty.
            Frames(10);
            Assert.Equal(new[] { "build Garage, loaded ", "finished Garage", "build Shop", "finished Shop", "unloaded Garage" }, log);
            Assert.Null(GameObject.Find("GarageCar"));
            Assert.Equal(0, AsyncSceneManager.Instance.ItemCount());

            // An unload queued again for the scene already gone is dropped; the load after it runs.
            AsyncSceneManager.Instance.AsyncLoad("Garage", AsyncSceneManager.ActionType.UNLOAD);
            AsyncSceneManager.Instance.AsyncLoad("Garage", AsyncSceneManager.ActionType.LOAD);
            Frames(10);
            Assert.NotNull(GameObject.Find("GarageCar"));
            Assert.Equal(0, AsyncSceneManager.Instance.ItemCount());
        }
        finally
        {
            AsyncSceneManager.OnSceneLoadFinished -= finished;
        }
    }
}

public class FieldAliasAttributeTests
{
    class Row
    {
        [FieldAlias("car_name")]
        public string carName;
        public int price;
    }

    [Fact]
    public void FindsFieldByAliasOnly()
    {
        // Lookup is by alias only: a field without FieldAlias is not found by its own name.
        Assert.Equal("carName", FieldAliasAttribute.GetFieldInfoByAliasName(new Row(), "car_name").Name);
        Assert.Null(FieldAliasAttribute.GetFieldInfoByAliasName(new Row(), "price"));
    }
}

public class AnimationTests : EngineTest
{
    [Fact]
    public void DynamicObjectsRestoreChildPoses()
    {
        var root = new GameObject("Dynamic");
        // The child is posed under an inactive root before DynamicObjects is added and the root
        // activated. RestoreObjects then brings back those poses after they have been changed.
        root.SetActive(false);
        var cone = new GameObject("Cone");
        cone.transform.SetParent(root.transform);
        cone.transform.position = new Vector3(1, 2, 3);
        cone.transform.rotation = Quaternion.Euler(0, 90, 0);
        root.AddComponent<DynamicObjects>();
        root.SetActive(true);

        cone.transform.position = new Vector3(9, 9, 9);
        cone.transform.rotation = Quaternion.Euler(30, 0, 0);
        DynamicObjects.Instance.RestoreObjects();

        Assert.Equal(new Vector3(1, 2, 3), cone.transform.position);
        Assert.True(Quaternion.Euler(0, 90, 0) == cone.transform.rotation);
    }

    [Fact]
    public void PosAnimationMovesOverItsDuration()
    {
        var go = new GameObject("Badge");
        go.transform.position = new Vector3(0, 0, 0);
        var anim = go.AddComponent<PosAnimation>();
        anim.finialPos = new Vector3(8, 4, 0);
        anim.duration = 1f;
        GameObject completed = null;
        anim.OnAniComplete = g => completed = g;
        anim.animate = true;

        // Three frames of 0.25 s leave the badge halfway from (0, 0, 0) to (8, 4, 0), with no
        // completion yet.
        Frames(3, 0.25f);
        Assert.Equal(new Vector3(4, 2, 0), go.transform.position);
        Assert.Null(completed);

        // The last frame passes the end: the badge stops on its end point.
        Frames(2, 0.3f);
        Assert.Equal(new Vector3(8, 4, 0), go.transform.position);
        // The completion callback is given the animated object itself.
        Assert.Same(go, completed);
        Assert.False(anim.IsAnimating());
    }
}

public class CSVExporterTests
{
    [Fact]
    public void WritesRowsWithTrailingSeparators()
    {
        string file = Path.GetTempFileName();
        try
        {
            CSVExporter.Export(file, new List<List<string>> { new List<string> { "car", "time" }, new List<string> { "Beetle", "61.2" } });
            // Every field is followed by a comma, the last one too, and each row ends with
            // Environment.NewLine. The file is read back as UTF-8.
            Assert.Equal("car,time," + Environment.NewLine + "Beetle,61.2," + Environment.NewLine, File.ReadAllText(file, Encoding.UTF8));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
