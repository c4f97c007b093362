/*
 * Checks the casino's decor pieces through the Play host. Each piece builds a model with more than
 * one non-empty mesh and runs five seconds without an exception or error in the shown log. The
 * doors toggle on use, a pavilion clears grass, and neighbouring pavilions share a bay. The
 * painters fill RGBA pixel arrays.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorvaDor.Tests
{
    public class DecorTests
    {
        static readonly string[] Decor = { "Casino Sign", "Hall Lantern", "Velvet Rope", "Hall Chandelier", "Cashier's Cage", "Mead Bar", "High Rollers' Board",
                                           "Cigar Lounge", "Gaming Pavilion", "Casino Doors", "Glazed Wall", "Tapestry Wall", "Hall Runner" };

        [Fact]
        public void EveryDecorPieceBuildsItsModelAndRunsInTheFrameLoop()
        {
            Play.Fresh();
            foreach (var name in Decor)
            {
                Play.Goto(0f, 0f);
                var piece = Play.Build(name);
                Assert.True(piece.GetComponentsInChildren<MeshFilter>(true).Count(f => f.sharedMesh != null && f.sharedMesh.vertexCount > 0) > 1, name);
                Play.Player.transform.position += new Vector3(12f, 0f, 0f);
            }
            // Five seconds of frames let every built piece run its updates before the log is
            // checked.
            Play.Wait(5f);
            Assert.False(Play.Saw("exception") || Play.Saw("[Error"), string.Join("\n", Play.Shown));
        }

        [Fact]
        public void CasinoDoorsOpenAndCloseOnUse()
        {
            Play.Fresh();
            var doors = Play.Build("Casino Doors");
            // Hover text names the next action at its end: Open while shut, Close while open.
            Assert.EndsWith("Open", Play.Look(doors));
            Play.Use();
            Assert.EndsWith("Close", Play.Look(doors));
            Assert.True(Play.Saw("[sound] sfx_door_open"));
            Play.Wait(2f);
            Play.Use();
            Assert.EndsWith("Open", Play.Look(doors));
        }

        [Fact]
        public void APlacedPavilionKeepsGrassOffItsFloor()
        {
            Play.Fresh();
            var pavilion = Play.Build("Gaming Pavilion");
            var ground = new GameObject("ground").AddComponent<Heightmap>();
            // A point 2 across and 1 along from the pavilion's position counts as cleared, and one
            // 30 away does not; a clutter reset keyed on that position is recorded with a value
            // above 2.
            Assert.True(ground.IsCleared(pavilion.transform.position + new Vector3(2f, 0f, 1f)));
            Assert.False(ground.IsCleared(pavilion.transform.position + new Vector3(30f, 0f, 0f)));
            Assert.Contains(ClutterSystem.instance.Resets, r => r.Key == pavilion.transform.position && r.Value > 2f);
            Object.Destroy(ground.gameObject);
        }

        [Fact]
        public void PavilionsSideBySideShowTheirSharedBayOnce()
        {
            Play.Fresh();
            // Both are built with the player unturned and 12 units apart along x.
            Play.Player.transform.rotation = Quaternion.identity;
            var left = Play.Build("Gaming Pavilion");
            Play.Goto(12f, 0f);
            var right = Play.Build("Gaming Pavilion");
            Play.Wait(2f);
            bool Shows(GameObject pavilion, string bay) => pavilion.GetComponentsInChildren<Transform>(true).First(t => t.name == bay).gameObject.activeSelf;
            // Both stand turned half round, so the left one's Bay4 and the right one's Bay5 meet.
            Assert.NotEqual(Shows(left, "Bay4"), Shows(right, "Bay5"));
            // The left one's Bay5 and the right one's Bay4 don't meet and stay shown.
            Assert.True(Shows(left, "Bay5") && Shows(right, "Bay4"));
        }

        /// <summary>
        /// Pixels are 4 bytes each, RGBA, in rows of width: pixel (x, y) starts at byte (y × width
        /// + x) × 4.
        /// </summary>
        static byte[] Pixel(byte[] pixels, int width, int x, int y) => pixels.Skip((y * width + x) * 4).Take(4).ToArray();

        [Fact]
        public void PaintersFillTheirPixels()
        {
            var glass = StainedGlassPainter.Paint();
            Assert.Equal(StainedGlassPainter.Width * StainedGlassPainter.Height * 4, glass.Length);
            Assert.Equal(new byte[] { 34, 28, 24, 255 }, Pixel(glass, StainedGlassPainter.Width, 2, 100));
            Assert.Equal(new byte[] { 236, 186, 78, 255 }, Pixel(glass, StainedGlassPainter.Width, 52, 150));
            // Glass alpha is only ever 150 or 255, with at least one pixel at 150; the tapestry is
            // fully opaque.
            Assert.Contains(Enumerable.Range(0, glass.Length / 4), i => glass[i * 4 + 3] == 150);
            Assert.All(Enumerable.Range(0, glass.Length / 4), i => Assert.Contains(glass[i * 4 + 3], new byte[] { 150, 255 }));

            var cloth = TapestryPainter.Paint();
            Assert.Equal(TapestryPainter.Width * TapestryPainter.Height * 4, cloth.Length);
            Assert.All(Enumerable.Range(0, cloth.Length / 4), i => Assert.Equal(255, cloth[i * 4 + 3]));
            Assert.Equal(new byte[] { 222, 168, 62, 255 }, Pixel(cloth, TapestryPainter.Width, 16, 16));
        }
    }
}
