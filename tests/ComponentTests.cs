/*
 * Checks three components outside any scene. Gradient's vertex colouring is tested on a hand-made
 * quad, DriftAnimations' wandering by reading its private fields through reflection frame by
 * frame, and MusicResourcePath's file naming against files made in a fresh data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    [Fact]
    public void GradientColoursAQuadFromBottomToTop()
    {
        Player.Fresh();
        Gradient gradient = new GameObject("label").AddComponent<Gradient>();
        VertexHelper vh = new VertexHelper();
        List<UIVertex> quad = new List<UIVertex>();
        // Two triangles spanning y 0 to 10, all coloured 9, and a seventh vertex at y 5 that sits
        // between the extremes.
        foreach (float y in new float[] { 0, 10, 10, 10, 0, 0 })
        {
            quad.Add(new UIVertex { position = new Vector3(0, y, 0), color = new Color32(9, 9, 9, 9) });
        }
        quad.Add(new UIVertex { position = new Vector3(0, 5, 0) });
        vh.AddUIVertexTriangleStream(quad);

        gradient.ModifyMesh(vh);

        List<UIVertex> result = new List<UIVertex>();
        vh.GetUIVertexStream(result);
        Assert.Equal(7, result.Count);
        foreach (UIVertex v in result)
        {
            // Colours follow height, not the input colour: y 0 gives 0, y 10 gives 255, and y 5
            // gives 127 (half of 255 is 127.5, cut to 127). Alpha always becomes 255.
            byte expected = v.position.y == 0 ? (byte)0 : v.position.y == 10 ? (byte)255 : (byte)127;
            Assert.Equal(new[] { expected, expected, expected, (byte)255 }, new[] { v.color.r, v.color.g, v.color.b, v.color.a });
        }
    }

    [Fact]
    public void DriftAnimationsMovesToAPointInItsRangeAndComesToRest()
    {
        Player.Fresh();
        GameObject go = new GameObject("cloud");
        go.transform.localPosition = new Vector3(100, 50, 0);
        DriftAnimations drift = go.AddComponent<DriftAnimations>();
        // The private fields are looked up by name, so renaming targetPoint or moveIng breaks this
        // test.
        FieldInfo target = typeof(DriftAnimations).GetField("targetPoint", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo moving = typeof(DriftAnimations).GetField("moveIng", BindingFlags.Instance | BindingFlags.NonPublic);

        int rests = 0;
        Vector3 last = go.transform.localPosition;
        // Up to 2000 frames of 0.05 s, which is 100 seconds, to see two separate rests.
        for (int frame = 0; frame < 2000 && rests < 2; frame++)
        {
            UnityEngine.Driver.Engine.Frame(0.05f);
            Vector3 pos = go.transform.localPosition;
            Vector3 aim = (Vector3)target.GetValue(drift);
            // Each target stays within 20 units of the start point (100, 50).
            Assert.InRange(aim.x, 80, 120);
            Assert.InRange(aim.y, 30, 70);
            // No axis moves more than one unit in a single frame.
            Assert.InRange(System.Math.Abs(pos.x - last.x), 0, 1);
            Assert.InRange(System.Math.Abs(pos.y - last.y), 0, 1);
            if (!(bool)moving.GetValue(drift))
            {
                // The last step that reaches the point ends the drift without being drawn.
                Assert.InRange(System.Math.Abs(aim.x - pos.x), 0, 1);
                Assert.InRange(System.Math.Abs(aim.y - pos.y), 0, 1);
                rests++;
            }
            last = pos;
        }
        Assert.Equal(2, rests);
    }

    [Fact]
    public void MusicResourcePathNamesThePieceFilesAndStopsAtTheFirstMissingPage()
    {
        string data = Player.Fresh();
        string folder = Path.Combine(data, "Config0102");
        Directory.CreateDirectory(folder);
        // Page 03 is missing, so the list must end at 02 even though 04 exists.
        foreach (string page in new[] { "01", "02", "04" })
        {
            File.WriteAllBytes(Path.Combine(folder, "Book1Score0203_" + page + ".png"), new byte[0]);
        }

        MusicResourcePath path = MusicResourcePath.GetMusicResourcePath(1, 2, 3);

        // Book 1, course 2, piece 3 name the folder Config0102 and the files Book1Score0203, each
        // number two digits wide.
        Assert.Equal(data + "/Config0102/Book1Score0203.xml", path.xmlPath);
        Assert.Equal(data + "/Config0102/Book1Score0203.mp3", path.mp3Path);
        Assert.Equal(data + "/Config0102/Book1Score0203.db", path.dbPath);
        Assert.Equal(new[] { data + "/Config0102/Book1Score0203_01.png", data + "/Config0102/Book1Score0203_02.png" }, path.pngList);
    }
}
