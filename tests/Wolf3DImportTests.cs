/*
 * Builds a minimal Wolfenstein 3D map pair in a temporary folder and checks that Wolf3DToWizordum
 * reads it. Words writes 16-bit values in the machine's byte order through BitConverter, and
 * Concat joins byte arrays in order. GAMEMAPS holds a signature, three compressed planes and a
 * header with the plane offsets, lengths, a 64×64 size and a 16-byte name. MAPHEAD holds the tag
 * followed by map header offsets.
 */
using System;
using System.IO;
using Wulfordum;
using Xunit;

public class Wolf3DImportTests
{
    /// <summary>
    /// In RLEW data, this tag followed by a count and a value expands to count copies of the value.
    /// </summary>
    const ushort Tag = 0xABCD;

    static byte[] Words(params ushort[] words)
    {
        byte[] b = new byte[words.Length * 2];
        for (int i = 0; i < words.Length; i++) BitConverter.GetBytes(words[i]).CopyTo(b, i * 2);
        return b;
    }

    static byte[] Concat(params byte[][] parts)
    {
        var ms = new MemoryStream();
        foreach (var p in parts) ms.Write(p, 0, p.Length);
        return ms.ToArray();
    }

    [Fact]
    public void ReadsAMapWrittenInTheWolfenstein3DFormat()
    {
        string dir = Path.Combine(Path.GetTempPath(), "wiz-wolf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);

        // Plane 0 (walls): 65 walls, a floor at (1,1), a door at (2,1), walls to the end; RLEW only.
        byte[] walls = Concat(Words(9 * 2), Words(8192, Tag, 65, 1, 0, 90, Tag, 4029, 1));
        // Plane 1 (objects): player start facing north at (1,1); a Carmack near pointer repeats "Tag, 65, 0".
        byte[] objects = Concat(Words(11 * 2), Words(8192, Tag, 65, 0, 19, 0xA703), new byte[] { 4 }, Words(Tag, 3965, 0));
        // The third plane is a single run of 4096 zeros.
        byte[] empty = Concat(Words(4 * 2), Words(8192, Tag, 4096, 0));

        byte[] signature = System.Text.Encoding.ASCII.GetBytes("TED5v1.0");
        // Each plane starts right after the previous one, with the first at 8, just past the
        // signature.
        int p0 = signature.Length, p1 = p0 + walls.Length, p2 = p1 + objects.Length, headerAt = p2 + empty.Length;
        byte[] name = new byte[16];
        System.Text.Encoding.ASCII.GetBytes("Wolf 1 Map 1").CopyTo(name, 0);
        byte[] header = Concat(BitConverter.GetBytes(p0), BitConverter.GetBytes(p1), BitConverter.GetBytes(p2),
            Words((ushort)walls.Length, (ushort)objects.Length, (ushort)empty.Length, 64, 64), name);
        File.WriteAllBytes(Path.Combine(dir, "GAMEMAPS.WL6"), Concat(signature, walls, objects, empty, header));

        // This holds 100 offsets of 32 bits each. Only the first points at the map header, and the
        // rest stay zero.
        byte[] offsets = new byte[400];
        BitConverter.GetBytes(headerAt).CopyTo(offsets, 0);
        File.WriteAllBytes(Path.Combine(dir, "MAPHEAD.WL6"), Concat(Words(Tag), offsets));

        Assert.True(Wolf3DToWizordum.LoadGameMaps(Path.Combine(dir, "GAMEMAPS.WL6")));
        var levels = Wolf3DToWizordum.GetLevelHeaders();
        Assert.Single(levels);
        Assert.Equal(0, levels[0].index);

        Wolf3DToWizordum.CellData[,] map = Wolf3DToWizordum.GetLevelData(levels[0].index);
        Assert.Equal(1, map[0, 0].wall.ID);
        Assert.Equal(0, map[1, 1].wall.ID);
        Assert.Equal(DoorType.Normal, map[2, 1].wall.DoorType);
        Assert.Equal(0, map[2, 1].wall.ID);
        // The last tile comes from the run of 4029 walls.
        Assert.Equal(1, map[63, 63].wall.ID);
        Assert.Equal(WizordumEntity.PlayerStart, map[1, 1].entity.EntityType);
        Assert.Equal(90f, map[1, 1].entity.Rotation);
        Assert.Equal(WizordumEntity.None, map[2, 1].entity.EntityType);
        Assert.Equal(0, map[63, 63].entity.ID);
    }
}
