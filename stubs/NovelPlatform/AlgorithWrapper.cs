// Stand-in for the platform's native QC algorithm library "QualityControlIndex" and its C# wrapper
// (AlgorithCSWrapper), which can't be had here. Its one algorithm, "SPECTAtenuationCrrection",
// computes the SPECT attenuation-correction test from the parameter file, the raw volume and the
// ROI file, and hands the result back as unmanaged floats, as the library's callers expect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public static class AlgorithWrapper
    {
        const string LibraryName = "QualityControlIndex";
        const string AlgorithmName = "SPECTAtenuationCrrection";

        const int ErrorOpenParamFile = 0x607E0000;
        const int ErrorReadImageData = 0x607E0001;
        const int ErrorReadParam = 0x607E0002;
        const int ErrorReadROICenter = 0x607E0003;
        const int ErrorReadROIRadius = 0x607E0004;
        const int ErrorTooFewSlices = 0x607E0005;
        const int ErrorBackgroundCount = 0x607E0006;

        static bool s_isLibraryLoaded = false;

        class AlgorithmOutput
        {
            public IntPtr Data = IntPtr.Zero;
            public int Size = 0;
        }

        public static bool InitDll(string strDllName)
        {
            s_isLibraryLoaded |= strDllName == LibraryName;
            return strDllName == LibraryName;
        }

        public static void UnloadDll()
        {
            s_isLibraryLoaded = false;
        }

        /// <summary>
        /// A handle for the algorithm once its library is loaded; IntPtr.Zero otherwise.
        /// </summary>
        public static IntPtr InitAlgorith(string strAlgorithmName, string strConfig, string strDllName)
        {
            if (!s_isLibraryLoaded || strDllName != LibraryName || strAlgorithmName != AlgorithmName)
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(new AlgorithmOutput()));
        }

        /// <summary>
        /// Frees the handle and its output.
        /// </summary>
        public static void UnloadAlgorith(IntPtr pAlgInterface)
        {
            GCHandle handle = GCHandle.FromIntPtr(pAlgInterface);
            Marshal.FreeHGlobal(((AlgorithmOutput)handle.Target).Data);
            handle.Free();
        }

        /// <summary>
        /// 0, or one of the library's error codes. On 0 the result replaces the handle's output.
        /// </summary>
        public static int Calculate(IntPtr pAlgInterface, string strParamFile, string strConfig, int nFlag)
        {
            int nRes = CalculateAttenuationCorrection(strParamFile, out float[] result);
            if (nRes == 0)
            {
                AlgorithmOutput output = (AlgorithmOutput)GCHandle.FromIntPtr(pAlgInterface).Target;
                Marshal.FreeHGlobal(output.Data);
                output.Size = result.Length * sizeof(float);
                output.Data = Marshal.AllocHGlobal(output.Size);
                Marshal.Copy(result, 0, output.Data, result.Length);
            }
            return nRes;
        }

        /// <summary>
        /// The last result: its floats and their size in bytes.
        /// </summary>
        public static void GetOutput(IntPtr pAlgInterface, ref IntPtr pData, ref int nSize)
        {
            AlgorithmOutput output = (AlgorithmOutput)GCHandle.FromIntPtr(pAlgInterface).Target;
            pData = output.Data;
            nSize = output.Size;
        }

        /// <summary>
        /// Output: ΔAir, ΔWater, ΔBone, the non-uniformity's maximum and minimum, then the Air,
        /// Water and Bone profiles of XDimSize values each (in %), all relative to the background.
        /// </summary>
        static int CalculateAttenuationCorrection(string strParamFile, out float[] result)
        {
            result = null;
            Dictionary<string, string> param = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(strParamFile))
                {
                    int nSep = line.IndexOf(":=");
                    if (nSep > 0)
                    {
                        param[line.Substring(0, nSep).Trim()] = line.Substring(nSep + 2).Trim().TrimEnd(';').Trim();
                    }
                }
            }
            catch (Exception)
            {
                return ErrorOpenParamFile;
            }

            if (!param.TryGetValue("InSPECTBinFilePath", out string strVolumeFile) || !param.TryGetValue("TxtCoordinatesPath", out string strROIFile)
                || !ReadInt(param, "RawFrameDataOffset", out int nOffset) || nOffset < 0
                || !ReadInt(param, "SPECTXDimSize", out int nX) || !ReadInt(param, "SPECTYDimSize", out int nY) || !ReadInt(param, "SPECTZSlices", out int nZ)
                || !ReadDouble(param, "SPECTXPixelSize", out double dPixelX) || !ReadDouble(param, "SPECTYPixelSize", out double dPixelY)
                || !ReadDouble(param, "SPECTZPixelSize", out double dPixelZ)
                || nX <= 0 || nY <= 0 || nZ <= 0 || dPixelX <= 0 || dPixelY <= 0)
            {
                return ErrorReadParam;
            }

            // The volume: float32 values, x fastest, then y, then z.
            int nPlane = nX * nY;
            float[] volume = new float[nPlane * nZ];
            try
            {
                byte[] bytes = File.ReadAllBytes(strVolumeFile);
                if (bytes.Length - nOffset < volume.Length * sizeof(float))
                {
                    return ErrorReadImageData;
                }
                Buffer.BlockCopy(bytes, nOffset, volume, 0, volume.Length * sizeof(float));
            }
            catch (Exception)
            {
                return ErrorReadImageData;
            }

            // The ROIs: "x, y, r" a line, centre in pixels, radius in mm; the last three are Air,
            // Water and Bone, and those before them background.
            List<double[]> rois = new List<double[]>();
            try
            {
                foreach (string line in File.ReadAllLines(strROIFile).Where(l => l.Trim().Length > 0))
                {
                    string[] values = line.Split(',');
                    double[] roi = new double[3];
                    if (values.Length < 2 || !TryParse(values[0], out roi[0]) || !TryParse(values[1], out roi[1]))
                    {
                        return ErrorReadROICenter;
                    }
                    if (values.Length < 3 || !TryParse(values[2], out roi[2]) || roi[2] <= 0)
                    {
                        return ErrorReadROIRadius;
                    }
                    rois.Add(roi);
                }
            }
            catch (Exception)
            {
                return ErrorReadROICenter;
            }
            if (rois.Count < 4)
            {
                return ErrorReadROICenter;
            }

            // Each ROI: the in-plane voxels inside its ellipse.
            List<List<int>> masks = rois.Select(roi =>
            {
                double dRadiusX = roi[2] / dPixelX;
                double dRadiusY = roi[2] / dPixelY;
                List<int> mask = new List<int>();
                for (int y = 0; y < nY; y++)
                {
                    for (int x = 0; x < nX; x++)
                    {
                        double dx = (x - roi[0]) / dRadiusX;
                        double dy = (y - roi[1]) / dRadiusY;
                        if (dx * dx + dy * dy <= 1.0)
                        {
                            mask.Add(y * nX + x);
                        }
                    }
                }
                return mask;
            }).ToList();
            List<List<int>> backgrounds = masks.Take(masks.Count - 3).ToList();
            List<int> background = backgrounds.SelectMany(m => m).ToList();

            // Phantom slices: the background's mean is at least half the largest slice mean.
            double[] sliceMeans = Enumerable.Range(0, nZ).Select(z => Mean(volume, background, new[] { z }, nPlane)).ToArray();
            double dMaxSliceMean = sliceMeans.Max();
            int[] slices = Enumerable.Range(0, nZ).Where(z => sliceMeans[z] >= dMaxSliceMean / 2).ToArray();
            if (slices.Length < 3)
            {
                return ErrorTooFewSlices;
            }

            double cB = Mean(volume, background, slices, nPlane);
            if (!(cB > 0))
            {
                return ErrorBackgroundCount;
            }

            double[] backgroundMeans = backgrounds.Select(m => Mean(volume, m, slices, nPlane)).ToArray();
            result = new float[5 + 3 * nX];
            for (int k = 0; k < 3; k++)
            {
                double[] insert = rois[rois.Count - 3 + k];
                result[k] = (float)((Mean(volume, masks[masks.Count - 3 + k], slices, nPlane) - cB) / cB);

                // The profile along the row through the insert's centre.
                int nRow = Math.Min(Math.Max((int)Math.Round(insert[1]), 0), nY - 1);
                for (int x = 0; x < nX; x++)
                {
                    result[5 + k * nX + x] = (float)(100.0 * (Mean(volume, new List<int> { nRow * nX + x }, slices, nPlane) - cB) / cB);
                }
            }
            result[3] = (float)((backgroundMeans.Max() - cB) / cB);
            result[4] = (float)((backgroundMeans.Min() - cB) / cB);
            return 0;
        }

        static double Mean(float[] volume, List<int> mask, int[] slices, int nPlane)
        {
            return slices.SelectMany(z => mask.Select(i => (double)volume[z * nPlane + i])).DefaultIfEmpty(double.NaN).Average();
        }

        static bool TryParse(string value, out double result)
        {
            return double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        static bool ReadDouble(Dictionary<string, string> param, string key, out double value)
        {
            value = 0;
            return param.TryGetValue(key, out string text) && TryParse(text, out value);
        }

        static bool ReadInt(Dictionary<string, string> param, string key, out int value)
        {
            value = 0;
            return param.TryGetValue(key, out string text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
