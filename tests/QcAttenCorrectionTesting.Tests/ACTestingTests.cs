/*
 * Each test runs the attenuation-correction plug-in's process unit on small synthetic images and
 * checks the files and numbers it produces. The constructor moves the process into a fresh
 * temporary directory and Dispose moves it back, so the volume and parameter files each test looks
 * for with Directory.GetFiles(".") come only from that test. A test first feeds an image through
 * updateParam, then sets ROIFile, then calls calculate. Every test that creates an activity ends
 * by calling Uninit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelPathHelper;
using Xunit;

namespace QcAttenCorrectionTesting.Tests
{
    /// <summary>
    /// The plug-in's jobs that run without WPF, each in a working directory of its own, where the
    /// plug-in writes its files.
    /// </summary>
    public class ACTestingTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is created, before the constructor changes the working
        /// directory.
        /// </summary>
        string m_oldDirectory = Environment.CurrentDirectory;

        public ACTestingTests()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            string directory = Environment.CurrentDirectory;
            // The directory is left before it is deleted, because a process's current directory
            // can't be removed on Windows.
            Environment.CurrentDirectory = m_oldDirectory;
            Directory.Delete(directory, true);
        }

        static NovelInstance Image(string uid, int width, int height, ushort[] pixels, double[] pixelSpacing)
        {
            NovelInstance inst = new NovelInstance(uid, null);
            inst.CreateImage(width, height, 16, 16, 15, false, pixels, pixelSpacing, null, null, 1, 0.0);
            return inst;
        }

        /// <summary>
        /// 40 x 40 pixels of 4 mm, 5 slices; slices 1 to 3 hold background 100, with 7 x 7 squares
        /// of other values around the ROIs of PhantomROIs.
        /// </summary>
        static NovelInstance Phantom()
        {
            // Each square is x, y and value, and covers pixels within 3 of its centre, 7 x 7 in
            // all.
            var squares = new[] { new[] { 24, 8, 120 }, new[] { 16, 16, 0 }, new[] { 8, 24, 50 }, new[] { 24, 32, 150 } };
            ushort[] pixels = new ushort[40 * 40 * 5];
            // Slices 0 and 4 stay zero, so only slices 1 to 3 carry the phantom.
            for (int z = 1; z <= 3; z++)
                for (int y = 0; y < 40; y++)
                    for (int x = 0; x < 40; x++)
                    {
                        var square = squares.FirstOrDefault(s => Math.Abs(x - s[0]) <= 3 && Math.Abs(y - s[1]) <= 3);
                        pixels[(z * 40 + y) * 40 + x] = (ushort)(square?[2] ?? 100);
                    }
            return Image("recon", 40, 40, pixels, new[] { 4.0, 4.0 });
        }

        /// <summary>
        /// Background ROIs of 100, 100 and 120, then Air (0), Water (50) and Bone (150); radius 8 mm.
        /// </summary>
        static List<double[]> PhantomROIs()
        {
            // The centres are x, y in the pixel coordinates of the squares: (24, 8) falls on the
            // 120 square, so the third background ROI reads 120 and not 100.
            return new List<double[]> { new[] { 8.0, 8, 8 }, new[] { 16.0, 8, 8 }, new[] { 24.0, 8, 8 }, new[] { 16.0, 16, 8 }, new[] { 8.0, 24, 8 }, new[] { 24.0, 32, 8 } };
        }

        [Fact]
        public void PluginLoadCreatesTheActivityByName()
        {
            var creator = new DllMain().CreateGFCreator();

            Assert.Equal(new[] { "ACTestingActivity" }, creator.GFClassList);
            var activity = Assert.IsType<ACTestingActivity>(creator.CreateObject("ACTestingActivity"));
            Assert.NotNull(activity.ProcessUnit);
            // A name that isn't in GFClassList gives null and not an exception.
            Assert.Null(creator.CreateObject("ACTesting"));
            activity.Uninit();
        }

        [Fact]
        public void ComposingFramesSumsTheChosenFramesAndStretchesTheSum()
        {
            var activity = new ACTestingActivity();
            NovelInstance inst = Image("frames", 2, 2, new ushort[] { 1, 2, 3, 4, 10, 20, 30, 40, 100, 0, 0, 0 }, new[] { 2.0, 2.0 });

            // Frames run from 1 up to the last; frame 2 ends the range, though 5 is asked for.
            NovelInstance sum = activity.ProcessUnit.composingFrames(inst, 1, 5);

            Assert.Equal(1, sum.GetFrameCount());
            // Frames 1 and 2 sum to 110, 20, 30, 40; minimum 20 maps to 0 and maximum 110 to
            // 65534, so 30 gives 10 / 90 * 65534 = 7281 and 40 gives 14563.
            Assert.Equal(new ushort[] { 65534, 0, 7281, 14563 }, sum.GetPixelData<ushort>());
            activity.Uninit();
        }

        [Fact]
        public void UpdateParamWritesTheVolumeAndFallsBackToTheProjectionSpacing()
        {
            var activity = new ACTestingActivity();
            ACTProcessUnit unit = activity.ProcessUnit;
            NovelInstance proj = Image("proj", 2, 2, new ushort[4], new[] { 3.0, 5.0 });
            unit.updateParam(Image("earlier", 2, 1, new ushort[2], new[] { 2.0, 2.0 }), proj);
            // Loading a second image must remove this earlier volume file.
            string earlierFile = Directory.GetFiles(".", "earlier_*.dat").Single();

            // Four pixels on a 2 x 1 image make two slices; with no pixel spacing of its own, the
            // projection's 3 and 5 are used.
            unit.updateParam(Image("recon", 2, 1, new ushort[] { 7, 65535, 0, 9 }, null), proj);
            unit.ROIFile = "missing.roi";
            // Even with a missing ROI file, calculate writes the parameter file that is read
            // below.
            unit.calculate(false);

            Assert.False(File.Exists(earlierFile));
            byte[] bytes = File.ReadAllBytes(Directory.GetFiles(".", "recon_*.dat").Single());
            float[] values = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
            Assert.Equal(new float[] { 7, 65535, 0, 9 }, values);
            string[] lines = File.ReadAllLines(Directory.GetFiles(".", "ParamFile4ACTesting_*.ini").Single());
            // The first three lines, the file paths and offset, depend on the run and are skipped;
            // X and Y sizes take the projection's first spacing, Z its second.
            Assert.Equal(new[] { "SPECTXDimSize:= 2;", "SPECTYDimSize:= 1;", "SPECTZSlices:= 2;", "SPECTXPixelSize:= 3;", "SPECTYPixelSize:= 3;", "SPECTZPixelSize:= 5;" }, lines.Skip(3));
            activity.Uninit();
        }

        [Fact]
        public void CalculateGivesTheDeltasNonuniformityAndProfilesOfThePhantom()
        {
            var activity = new ACTestingActivity();
            ACTProcessUnit unit = activity.ProcessUnit;
            unit.updateParam(Phantom(), null);
            unit.ROIFile = ACTestingParam.generateROIFile(PhantomROIs());

            Assert.Equal(0, unit.calculate(false));

            float[] result = unit.ResultedData;
            Assert.Equal(5 + 3 * 40, result.Length);
            // The background: (100 + 100 + 120) / 3 over slices 1 to 3.
            double[] expected = { -1.0, -0.53125, 0.40625, 0.125, -0.0625 };
            for (int i = 0; i < 5; i++)
                Assert.Equal(expected[i], result[i], 4);
            // Three profiles of 40 follow the five values, in percent of the background: the air
            // square at index 16 of the first gives -100.
            Assert.Equal(-100.0, result[5 + 16], 3);
            Assert.Equal(-6.25, result[5 + 0], 3);
            Assert.Equal(-53.125, result[5 + 40 + 8], 3);
            Assert.Equal(40.625, result[5 + 80 + 24], 3);
            activity.Uninit();
        }

        [Fact]
        public void CalculateReportsAMissingOrBrokenROIFile()
        {
            var activity = new ACTestingActivity();
            ACTProcessUnit unit = activity.ProcessUnit;
            unit.updateParam(Phantom(), null);

            // With no ROI file set, no parameter file is written.
            Assert.Equal(-2, unit.calculate(false));
            Assert.Empty(Directory.GetFiles(".", "ParamFile4ACTesting_*.ini"));

            // Three lines: the inserts without a background.
            unit.ROIFile = ACTestingParam.generateROIFile(PhantomROIs().Skip(3).ToList());
            int code = unit.calculate(false);
            Assert.Equal(0x607E0003, code);
            Assert.True(CoreDefine.ErrorCodeMapper.ContainsKey(code));
            Assert.Null(unit.ResultedData);
            activity.Uninit();
        }

        [Fact]
        public void ParamFileRewritesEachKnownKeyFromTheChosenTemplate()
        {
            string oldTemplatesPath = AlgorithmHelper.AlgorithmNEMA_TemplatesPath;
            AlgorithmHelper.AlgorithmNEMA_TemplatesPath = Environment.CurrentDirectory;
            // The indented RawFrameDataOffset and the trailing text after SPECTZPixelSize test
            // that a known key's whole line is rewritten; the tab-indented SPECTZSlices must pass
            // through unchanged.
            File.WriteAllText("SPECTAtenuationCrrection.ini", string.Join("\r\n", "[SPECT AC]", "InSPECTBinFilePath:= a;", "TxtCoordinatesPath:= b;",
                "  RawFrameDataOffset:=5", "SPECTXDimSize:= 1;", "SPECTYDimSize:= 1;", "SPECTZSlices:= 1;", "SPECTXPixelSize:= 1;",
                "SPECTYPixelSize:= 1;", "SPECTZPixelSize:= 1; old", "\tSPECTZSlices:= 9;"));
            File.WriteAllText("SPECTAtenuationCrrectionMPH.ini", "[MPH]\r\n");
            var param = new ACTestingParam { RawPixelBuffer = "v.dat", ROIFile = "r.roi", RawPixelBufferOffset = 8, XDimSize = 64, YDimSize = 48, ZDimSize = 16, XPixelSize = 2, YPixelSize = 3, ZPixelSize = 5 };
            try
            {
                Assert.True(ACTestParam_InputFile.SaveACTestingParamInputFile("plain.ini", param));
                Assert.True(ACTestParam_InputFile.SaveACTestingParamInputFile("mph.ini", param, true));
            }
            finally
            {
                // The templates path is static, so it is put back even if saving throws.
                AlgorithmHelper.AlgorithmNEMA_TemplatesPath = oldTemplatesPath;
            }

            // The CRLF line ends of the template come out as LF, with a closing newline.
            Assert.Equal("[SPECT AC]\nInSPECTBinFilePath:= v.dat;\nTxtCoordinatesPath:= r.roi;\nRawFrameDataOffset:= 8;\nSPECTXDimSize:= 64;\n" +
                "SPECTYDimSize:= 48;\nSPECTZSlices:= 16;\nSPECTXPixelSize:= 2;\nSPECTYPixelSize:= 3;\nSPECTZPixelSize:= 5;\n\tSPECTZSlices:= 9;\n",
                File.ReadAllText("plain.ini"));
            // The MPH template, chosen by the third argument, has no known keys and is copied as
            // is.
            Assert.Equal("[MPH]\n", File.ReadAllText("mph.ini"));
        }
    }
}
