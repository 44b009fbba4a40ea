/*
 * Checks that Source textures and materials reach Unity objects. Each test writes image or
 * material files (loose, or inside a package) into a temporary game folder and starts a world over
 * it. It then builds or loads scene objects, steps the engine, and compares shaders, settings and
 * pixels. Pixel comparisons go through Px, so each expected string lists rows bottom first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using S2U;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TexturesTests
    {
        // Pixels as "r,g,b,a" joined by ';', bottom row first as the engine keeps them.
        static string Px(Texture tex) => string.Join(";", ((Texture2D)tex).GetPixels32().Select(p => $"{p.r},{p.g},{p.b},{p.a}"));

        [Fact]
        public void WorldspawnSetsTheSkyboxFromTheFacesOfSkynameWithTheUpFaceTurned()
        {
            string game = World.TempFolder();
            foreach (string face in new[] { "bk", "ft", "lf", "rt" })
                VtfWriter.Save(game, "materials/skybox/skytest" + face + ".vtf", VtfWriter.Rgba(1, 1, 10, 20, 30, 255));
            // The up face is two pixels wide and one high: red on the left, blue on the right.
            VtfWriter.Save(game, "materials/skybox/skytestup.vtf", VtfWriter.Rgba(2, 1, 255, 0, 0, 255, 0, 0, 255, 255));
            World.New(game);

            World.Load<worldspawn>("classname", "worldspawn", "skyname", "skytest");
            Engine.Step();

            Material sky = RenderSettings.skybox;
            Assert.Equal("Skybox/6 Sided", sky.shader.name);
            Assert.Equal("10,20,30,255", Px(sky.GetTexture("_RightTex")));
            Assert.Equal(TextureWrapMode.Clamp, sky.GetTexture("_BackTex").wrapMode);
            // No down face file is written, so that slot stays empty instead of failing the load.
            Assert.Null(sky.GetTexture("_DownTex"));
            // Turned clockwise: the left (red) end goes to the top.
            Texture up = sky.GetTexture("_UpTex");
            // After the quarter turn the 2x1 image becomes 1x2.
            Assert.Equal((1, 2), (up.width, up.height));
            // Px reads bottom row first, so blue at the bottom and red on top gives this string.
            Assert.Equal("0,0,255,255;255,0,0,255", Px(up));
        }

        [Fact]
        public void RendererMaterialsAreReplacedByTheVmtFilesOfTheirNames()
        {
            string game = World.TempFolder();
            // The material names its texture with a backslash path and a trailing line comment,
            // and both must be handled. The texture itself exists only inside the package written
            // below.
            VtfWriter.Save(game, "materials/models/crate.vmt", Encoding.UTF8.GetBytes("\"VertexLitGeneric\"\n{\n\t\"$basetexture\" \"models\\crate_color\" // in the package\n}\n"));
            Directory.CreateDirectory(Path.Combine(game, "hl2"));
            VpkWriter.Write(Path.Combine(game, "hl2", "pak01_dir.vpk"), new Dictionary<string, byte[]>
            {
                ["materials/models/crate_color.vtf"] = VtfWriter.Rgba(1, 1, 1, 2, 3, 4)
            });
            World.New(game);
            MeshRenderer renderer = null;
            Engine.BuildScene(() =>
            {
                var go = new GameObject("crate");
                renderer = go.AddComponent<MeshRenderer>();
                renderer.materials = new[] { new Material(Shader.Find("Standard")) { name = "crate" }, new Material(Shader.Find("Standard")) { name = "gone" } };
                // The folder plus the material name "crate" leads to models/crate.vmt. No file
                // exists for "gone", so that slot becomes null.
                go.AddComponent<RendererSourceMaterialLoader>().cdFolder = "models\\";
            });
            Engine.Step();

            Assert.Equal("VertexLitGeneric", renderer.materials[0].shader.name);
            Assert.Equal("crate", renderer.materials[0].name);
            Assert.Equal("1,2,3,4", Px(renderer.materials[0].mainTexture));
            Assert.Null(renderer.materials[1]);
            // After replacing the materials, the loader component removes itself.
            Assert.Null(renderer.GetComponent<RendererSourceMaterialLoader>());
        }

        [Fact]
        public void ParticleSystemSourceMaterialGivesTheParticleRendererItsMaterial()
        {
            string game = World.TempFolder();
            // This material is written without quotes and with mixed case in the key, unlike the
            // one in the renderer test.
            VtfWriter.Save(game, "materials/effects/blood.vmt", Encoding.UTF8.GetBytes("UnlitGeneric\n{\n\t$baseTexture effects/blood\n}\n"));
            VtfWriter.Save(game, "materials/effects/blood.vtf", VtfWriter.Rgba(1, 1, 200, 0, 0, 255));
            World.New(game);
            ParticleSystemRenderer renderer = null;
            Engine.BuildScene(() =>
            {
                var go = new GameObject("Blood");
                go.AddComponent<ParticleSystem>();
                renderer = go.AddComponent<ParticleSystemRenderer>();
                go.AddComponent<ParticleSystemSourceMaterial>().materialName = "effects/blood";
            });

            // No Engine.Step precedes these checks, so the material must already be set once
            // BuildScene returns.
            Assert.Equal("UnlitGeneric", renderer.material.shader.name);
            Assert.Equal("200,0,0,255", Px(renderer.material.mainTexture));
        }

        [Fact]
        public void LoadLightmapGivesTheMapsModelsLightmapZeroAndItsPropsNone()
        {
            World.New();
            SourceMap map = SourceMap.currentMap;
            MeshRenderer Piece(GameObject parent, bool isStatic = false)
            {
                var go = new GameObject("piece") { isStatic = isStatic };
                go.transform.SetParent(parent.transform, false);
                return go.AddComponent<MeshRenderer>();
            }
            var model = new GameObject("model0");
            model.transform.SetParent(map.modelsRoot.transform, false);
            // Two pieces sit under a model, one of them static, and a third sits under the props
            // root. This separates the three cases asserted below.
            MeshRenderer piece = Piece(model), staticPiece = Piece(model, true), prop = Piece(map.propsRoot);
            var lightmap = new Texture2D(1, 1) { name = "other_lightmap" };
            Engine.BuildScene(() =>
            {
                var loader = new GameObject("lightmap").AddComponent<LoadLightmap>();
                loader.map = map.root;
                loader.lightmapcolor = lightmap;
                // The non-static piece gets 0.5 as its lightmap scale. The static piece keeps 1,1,
                // as the asserts show.
                loader.Scale = 0.5f;
            });
            Engine.Step();

            Assert.Equal((0, new Vector4(0.5f, 0.5f, 0, 0)), (piece.lightmapIndex, piece.lightmapScaleOffset));
            Assert.Equal((0, new Vector4(1, 1, 0, 0)), (staticPiece.lightmapIndex, staticPiece.lightmapScaleOffset));
            // Props are not given lightmap 0 but index 255.
            Assert.Equal(255, prop.lightmapIndex);
            // Exactly one lightmap entry is registered, and it holds the very texture handed to
            // the loader.
            Assert.Same(lightmap, Assert.Single(LightmapSettings.lightmaps).lightmapColor);
        }

        // A 1x2 image, top pixel then bottom pixel, in each format the library converts.
        [Theory]
        [InlineData(0, new byte[] { 255, 0, 0, 255, 0, 0, 255, 128 }, "0,0,255,128;255,0,0,255")]
        [InlineData(12, new byte[] { 0, 0, 255, 255, 255, 0, 0, 128 }, "0,0,255,128;255,0,0,255")]
        [InlineData(3, new byte[] { 0, 0, 255, 255, 0, 0 }, "0,0,255,255;255,0,0,255")]
        [InlineData(5, new byte[] { 200, 50 }, "50,50,50,255;200,200,200,255")]
        [InlineData(13, new byte[] { 0x00, 0xF8, 0x1F, 0x00, 0x00, 0x01, 0, 0 }, "0,0,255,255;255,0,0,255")]
        [InlineData(15, new byte[] { 255, 0, 0x00, 0x10, 0, 0, 0, 0, 0x00, 0xF8, 0x1F, 0x00, 0x00, 0x01, 0, 0 }, "0,0,255,0;255,0,0,255")]
        public void VtfImagesLoadAsTexturesWithRowZeroAtTheBottom(int format, byte[] data, string pixels)
        {
            string game = World.TempFolder();
            VtfWriter.Save(game, "materials/t.vtf", VtfWriter.Vtf(1, 2, format, data));
            World.New(game);

            // The engine's loader and the library's own loader below must both produce the same
            // pixels.
            Assert.Equal(pixels, Px(VTFLoader.LoadFile("t.vtf")));
            var file = new VTFLibrary.VTFLib.VTFFile();
            // Save places the file under hl2, so the library opens it by its full path.
            Assert.True(file.Load(Path.Combine(game, "hl2/materials/t.vtf")));
            Assert.Equal(pixels, Px(file.GetDataTest()));
        }

        [Fact]
        public void BothFlipsTurnAnRgbaImageOfFourPixelsUpsideDown()
        {
            string game = World.TempFolder();
            byte[] rgba = { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4 };
            VtfWriter.Save(game, "materials/t.vtf", VtfWriter.Rgba(2, 2, rgba));
            World.New(game);
            var file = new VTFLibrary.VTFLib.VTFFile();
            Assert.True(file.Load(Path.Combine(game, "hl2/materials/t.vtf")));
            // The written file has no thumbnail, so both thumbnail sizes read zero.
            Assert.Equal((0u, 0u), (file.GetThumbnailWidth(), file.GetThumbnailHeight()));

            // The file stores 1,2 on the top row and 3,4 on the bottom. The texture keeps the
            // bottom row first, giving 3,4 then 1,2.
            Assert.Equal("3,3,3,3;4,4,4,4;1,1,1,1;2,2,2,2", Px(VTFLoader.LoadFile("t.vtf")));
            // The row flip works on the raw buffer: with width 2, each row is 8 bytes, and the two
            // rows trade places.
            Assert.Equal(new byte[] { 3, 3, 3, 3, 4, 4, 4, 4, 1, 1, 1, 1, 2, 2, 2, 2 }, file.FlipImageUnityVer(rgba));
        }

        [Fact]
        public void TheFilterModeAppliesToLoadedTexturesAndToThoseLoadedLater()
        {
            string game = World.TempFolder();
            VtfWriter.Save(game, "materials/t.vtf", VtfWriter.Rgba(1, 1, 0, 0, 0, 255));
            World.New(game);
            // The filter mode is global, so the finally block restores Bilinear for later tests
            // even if an assert fails.
            try
            {
                Texture2D before = VTFLoader.LoadFile("t.vtf");
                SourceGraphics.SetTextureFilterMode(FilterMode.Point);
                // Setting the mode also changes a texture that was loaded before the call.
                Assert.Equal(FilterMode.Point, before.filterMode);
                Assert.Equal(FilterMode.Point, VTFLoader.LoadFile("t.vtf").filterMode);
                // A missing file yields null rather than an exception.
                Assert.Null(VTFLoader.LoadFile("missing.vtf"));
            }
            finally
            {
                SourceGraphics.SetTextureFilterMode(FilterMode.Bilinear);
            }
        }
    }
}
