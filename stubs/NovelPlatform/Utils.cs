// Stand-in for the imaging platform's utilities (Utils2020) and path helper (NovelPathHelper),
// which can't be had here. The getters return what the stand-in image objects hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NovelImageObjectNS;

namespace Utils2020
{
    public static class utils
    {
        /// <summary>
        /// Each value v becomes v * slope + intercept.
        /// </summary>
        public static float[] ushort2float(ushort[] data, float slope, float intercept)
        {
            return data.Select(v => v * slope + intercept).ToArray();
        }

        /// <summary>
        /// The raw floats, as the machine stores them (little-endian here).
        /// </summary>
        public static byte[] GetBytes(float[] data)
        {
            byte[] bytes = new byte[data.Length * sizeof(float)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Rounded and clamped to 0..65535.
        /// </summary>
        public static ushort[] double2ushort(double[] data)
        {
            return data.Select(v => (ushort)Math.Round(Math.Min(Math.Max(v, 0.0), 65535.0))).ToArray();
        }

        public static double getSliceThickness(NovelInstance inst)
        {
            return inst.SliceThickness;
        }

        public static double getSliceThickness(NovelSeries series)
        {
            return series.GetInstanceAt(0).SliceThickness;
        }

        /// <summary>
        /// The instance's first detector info.
        /// </summary>
        public static NMDetectorInfo getDetectorInfo(NovelInstance inst)
        {
            return inst.nMDetectorModule?.listDetectorInfoSQ.FirstOrDefault();
        }

        public static List<string> getIsotopeNames(NovelInstance inst)
        {
            return inst.IsotopeNames;
        }

        public static double getEffectiveEnergy(NovelInstance inst)
        {
            return inst.EffectiveEnergy;
        }

        public static string getAcqMode(NovelInstance inst)
        {
            return inst.AcqMode;
        }

        public static string[] getReconMethod(NovelInstance inst)
        {
            return inst.ReconMethod;
        }

        public static int getNumOfViews(NovelInstance inst)
        {
            return inst.NumOfViews;
        }
    }
}

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        /// <summary>
        /// The folder that holds the algorithm's parameter templates: Config/AlgorithmNEMA beside
        /// the running program, where the plug-in's build puts them.
        /// </summary>
        public static string AlgorithmNEMA_TemplatesPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "AlgorithmNEMA");
    }
}
