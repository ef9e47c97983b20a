/*
 * Builds a stand-alone test host for the plug-in. It creates the activity by class name through
 * the plug-in's factory, initialises it, and shows its display widget in a WPF window; closing the
 * window calls Uninit. It then builds three inputs that share one study: an empty NM projection, a
 * one-item list holding a synthetic reconstruction, and a CT series. Each input goes into a pipe
 * with its own interface UID. All three pipes are added to Inputers before the data flow is turned
 * on with the projection pipe, and only then does the WPF message loop start.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using DicomFileAPI;
using DicomFileAPI.CT;
using DicomFileAPI.NM;
using NovelGeneralActivity;
using NovelImageObjectNS;

namespace Host
{
    /// <summary>
    /// Does the platform's part: loads the plug-in, shows its widget, connects a phantom's
    /// projection, reconstruction and CT series, and turns the data flow on.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 64 pixels of 4 mm give a 256 mm field, and -128 mm in CreateDetectors is half of it, so
        /// the field is centred on the origin.
        /// </summary>
        const int ImageSize = 64;
        const double PixelSize = 4.0;

        /// <summary>
        /// WPF needs a single-threaded apartment to create the Window and the Application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The plug-in's paths are relative to the directory it runs in.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The direct cast throws if the factory returns a different type.
            var activity = (NovelGeneralActivity.NovelGeneralActivity)new NovelGeneralFactoryNS.DllMain().CreateGFCreator().CreateObject("ACTestingActivity");
            activity.Init();
            Window window = new Window { Title = "AC testing", Width = 1400, Height = 900, Content = activity.ActivityDisplayWidget };
            window.Closed += (sender, e) => activity.Uninit();

            NovelStudy study = new NovelStudy();
            NovelActivityDataPipe projectionPipe = new NovelActivityDataPipe { InterfaceUID = "UID11" };
            // Each pipe carries a different body: a single NovelInstance here, a
            // List<NovelInstance> for the reconstruction, and a NovelSeries for the CT.
            projectionPipe.DataSource.DataBody = CreateProjection(study);
            NovelActivityDataPipe reconPipe = new NovelActivityDataPipe { InterfaceUID = "UID12" };
            reconPipe.DataSource.DataBody = new List<NovelInstance> { CreateReconstruction(study) };
            NovelActivityDataPipe ctPipe = new NovelActivityDataPipe { InterfaceUID = "UID13" };
            ctPipe.DataSource.DataBody = CreateCTSeries(study);
            activity.Inputers.AddRange(new[] { projectionPipe, reconPipe, ctPipe });
            activity.OnDataFlowTurnOn(projectionPipe);

            // Run blocks until the window closes.
            new Application().Run(window);
        }

        static NMDetectorModule CreateDetectors()
        {
            NMDetectorModule detectors = new NMDetectorModule();
            // A 3-degree step over 360 degrees gives 120 views, which matches NumOfViews in
            // CreateProjection.
            detectors.listDetectorInfoSQ.Add(new NMDetectorInfo
            {
                ImagePositionPatient = new[] { "-128", "-128", "0" },
                CollimatorNames = new[] { "LEHR" },
                dAngularStep = 3.0,
                TotalScanArc = 360.0
            });
            return detectors;
        }

        static NovelInstance CreateProjection(NovelStudy study)
        {
            NovelInstance projection = new NovelInstance("projection", new NovelSeries(study));
            // One 64 × 64 frame of zeros, 16-bit unsigned, slope 1, intercept 0.
            projection.CreateImage(ImageSize, ImageSize, 16, 16, 15, false, new ushort[ImageSize * ImageSize], new[] { PixelSize, PixelSize }, null, null, 1, 0.0);
            projection.nMDetectorModule = CreateDetectors();
            projection.IsotopeNames = new List<string> { "Tc99m" };
            projection.EffectiveEnergy = 140.0;
            projection.AcqMode = "STEP AND SHOOT";
            projection.NumOfViews = 120;
            DicomFileNM dcmFile = new DicomFileNM();
            dcmFile.fodicomNMIsotopeModule.EneryWindowInfoSQ.Add(new EneryWindowItem { EnergyWindowName = "Tc99m 140 keV" });
            projection.DcmFileObj = dcmFile;
            return projection;
        }

        /// <summary>
        /// A cylinder of 100 mm radius in slices 1 to 6 of 8, its activity rising slightly from
        /// left to right, with Air, Water and Bone inserts of 15 mm radius on the 60 mm ring at 90,
        /// 210 and -30 degrees, where the widget places their ROIs.
        /// </summary>
        static NovelInstance CreateReconstruction(NovelStudy study)
        {
            // Each entry is an angle in degrees and a multiplier. The insert centres are 60·√3 ≈
            // 103.9 mm apart, more than the 30 mm of two radii, so at most one multiplier applies
            // to any pixel.
            double[][] inserts = { new[] { 90.0, 1.05 }, new[] { 210.0, 1.0 }, new[] { -30.0, 0.95 } };
            const int frames = 8;
            ushort[] pixels = new ushort[ImageSize * ImageSize * frames];
            // Frames 0 and 7 stay all zero.
            for (int z = 1; z < frames - 1; z++)
            {
                for (int y = 0; y < ImageSize; y++)
                {
                    for (int x = 0; x < ImageSize; x++)
                    {
                        // Pixel 32 maps to 0 mm. dy flips the row index so that y points up. For
                        // example, x = 57 gives dx = 100, which is still inside the cylinder
                        // because the test below is a strict greater-than.
                        double dx = (x - ImageSize / 2.0) * PixelSize;
                        double dy = (ImageSize / 2.0 - y) * PixelSize;
                        if (dx * dx + dy * dy > 100.0 * 100.0)
                            continue;
                        // Inside the cylinder this gives 800 to 1200. For example, the Bone insert
                        // centre at dx ≈ 52 gives 1104 × 0.95 ≈ 1049, and the Air insert centre at
                        // dx = 0 gives 1000 × 1.05 = 1050.
                        double value = 1000.0 + 2.0 * dx;
                        foreach (double[] insert in inserts)
                        {
                            double angle = insert[0] * Math.PI / 180.0;
                            if (Math.Pow(dx - 60.0 * Math.Cos(angle), 2) + Math.Pow(dy - 60.0 * Math.Sin(angle), 2) <= 15.0 * 15.0)
                                value *= insert[1];
                        }
                        // Index layout is x fastest, then y, then frame; frame z starts at z ×
                        // 4096. Every value stays far below the ushort limit.
                        pixels[(z * ImageSize + y) * ImageSize + x] = (ushort)value;
                    }
                }
            }
            NovelInstance recon = new NovelInstance("reconstruction", new NovelSeries(study));
            // Eight frames follow from the array length of 32768 divided by 64 × 64.
            recon.CreateImage(ImageSize, ImageSize, 16, 16, 15, false, pixels, new[] { PixelSize, PixelSize }, null, null, 1, 0.0);
            // A slice thickness equal to the pixel size makes the voxels 4 mm cubes.
            recon.SliceThickness = PixelSize;
            recon.ReconMethod = new[] { "OSEM", "AC" };
            recon.nMDetectorModule = CreateDetectors();
            return recon;
        }

        /// <summary>
        /// Four CT slices of the cylinder: water (1024) in air (24).
        /// </summary>
        static NovelSeries CreateCTSeries(NovelStudy study)
        {
            NovelSeries series = new NovelSeries(study);
            for (int i = 0; i < 4; i++)
            {
                ushort[] pixels = new ushort[ImageSize * ImageSize];
                for (int k = 0; k < pixels.Length; k++)
                {
                    double dx = (k % ImageSize - ImageSize / 2.0) * PixelSize;
                    // Unlike the reconstruction, dy is not flipped here; the centred circle is
                    // symmetric, so the mask is the same.
                    double dy = (k / ImageSize - ImageSize / 2.0) * PixelSize;
                    // With the intercept of -1024 passed to CreateImage below, 1024 becomes 0 HU
                    // for water and 24 becomes -1000 HU for air.
                    pixels[k] = (ushort)(dx * dx + dy * dy <= 100.0 * 100.0 ? 1024 : 24);
                }
                // Passing the series as parent adds the slice to it, so the loop needs no explicit
                // add.
                NovelInstance slice = new NovelInstance("ct" + i, series);
                slice.CreateImage(ImageSize, ImageSize, 16, 16, 15, false, pixels, new[] { PixelSize, PixelSize }, null, null, 1, -1024.0);
                // Four 16 mm slices span 64 mm, while the eight 4 mm reconstruction frames span 32
                // mm.
                slice.SliceThickness = 16.0;
                DicomFileCT dcmFile = new DicomFileCT();
                dcmFile.CTImageModule.KVP = "120";
                dcmFile.CTImageModule.XRayTubeCurrent = "80";
                dcmFile.CTImageModule.ConvolutionKernel = new[] { "B30s" };
                slice.DcmFileObj = dcmFile;
            }
            return series;
        }
    }
}
