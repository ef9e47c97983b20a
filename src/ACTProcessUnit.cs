/*
 * Wraps one instance of the native attenuation-correction quality-control algorithm. The
 * constructor gets its interface; updateParam writes a reconstructed volume as raw floats to a
 * temporary file and records its geometry; calculate builds an ini parameter file from that state
 * and runs the algorithm. The raw-file path in m_param is shared state: updateParam and UnLoad
 * delete the previous file, so at most one such file per unit remains. calculate needs ROIFile set
 * and updateParam called first, and UnLoad must run before the library itself is unloaded.
 * composingFrames is a separate helper that sums a frame range into one 16-bit image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;

using NovelImageObjectNS;
using System.IO;

using System.Runtime.InteropServices;

using AlgorithCSWrapper;

using Utils2020;

using static System.Math;


namespace QcAttenCorrectionTesting
{
    public class ACTProcessUnit
    {
        /// <summary>
        /// Handle from the wrapper; every later algorithm call passes it, and UnLoad releases it.
        /// </summary>
        IntPtr m_pAlgInterface = IntPtr.Zero;

        /// <summary>
        /// Holds the values later written into the ini file; its empty RawPixelBuffer means no
        /// temporary file exists yet.
        /// </summary>
        ACTestingParam m_param = new ACTestingParam();
        public string ROIFile { get; set; } = null;
        /// <summary>
        /// Set by calculate only when the output has the expected size, otherwise null.
        /// </summary>
        public float[] ResultedData { get; set; } = null;


        public ACTProcessUnit()
        {
            // A zero handle means the interface could not be obtained, so construction fails
            // instead of leaving an unusable unit.
            m_pAlgInterface = AlgorithWrapper.InitAlgorith(@"SPECTAtenuationCrrection", "", "QualityControlIndex");
            if (IntPtr.Zero == m_pAlgInterface)
            {
                throw new Exception("QC AlgorithWrapper get interface of  SpectSystemReconSpatialResolution failed");
            }
        }

        public void UnLoad()
        {
            // The temporary raw file is removed before the interface is released.
            if (m_param.RawPixelBuffer.Length > 0 && File.Exists(m_param.RawPixelBuffer))
            {
                File.Delete(m_param.RawPixelBuffer);
            }
            AlgorithWrapper.UnloadAlgorith(m_pAlgInterface);
        }

        public void updateParam(NovelInstance inst, NovelInstance proj)
        {
            // The file from an earlier call is dropped so repeated updates don't pile up raw
            // files.
            if (m_param.RawPixelBuffer.Length > 0 && File.Exists(m_param.RawPixelBuffer))
            {
                File.Delete(m_param.RawPixelBuffer);
            }

            // Pixels are converted with slope 1 and intercept 0, so the stored floats equal the
            // raw 16-bit values.
            double rescale_slope = 1.0;
            double rescale_intercept = 0.0;

            float[] pixel = Utils2020.utils.ushort2float(inst.GetPixelData<ushort>(), (float)rescale_slope, (float)rescale_intercept);
            // The UID plus a millisecond timestamp gives each dump its own name in the working
            // directory.
            string strOutputPath = inst.SOPInstanceUID + "_" + DateTime.Now.ToString("yyyyMMddhhmmssfff")+ ".dat";
            using (BinaryWriter bw = new BinaryWriter(File.Open(strOutputPath, FileMode.Create)))
            {
                bw.Write(Utils2020.utils.GetBytes(pixel));
            }

            m_param.RawPixelBuffer = strOutputPath;

            m_param.RawPixelBufferOffset = 0;
            m_param.XDimSize = inst.Width;
            m_param.YDimSize = inst.Height;
            m_param.ZDimSize = (int)inst.GetFrameCount();

            // Without spacing on the volume, the projection's spacing is used: its first value for
            // both X and Y, its second for Z.
            if (inst.PixelSpacing == null)
            {
                m_param.XPixelSize = proj.PixelSpacing[0];
                m_param.YPixelSize = proj.PixelSpacing[0];
                m_param.ZPixelSize = proj.PixelSpacing[1];
            }
            else
            {
                m_param.XPixelSize = inst.PixelSpacing[0];
                m_param.YPixelSize = inst.PixelSpacing[1];
                m_param.ZPixelSize = Utils2020.utils.getSliceThickness(inst);
            }
        }

        public int calculate(bool bIsMPHIn)
        {
            int nRes = 0;
            ResultedData = null;
            // -2 and -1 are this method's own codes, both listed in CoreDefine; other nonzero
            // values come from the algorithm.
            if (ROIFile == null)
            {
                return -2;
            }

            /*
             Save param file
             */
            m_param.ROIFile = ROIFile;
            string inifileName = @"ParamFile4ACTesting_"+ DateTime.Now.ToString("yyyyMMddhhmmssfff")+".ini";
            bool isSaved = ACTestParam_InputFile.SaveACTestingParamInputFile(inifileName, m_param, bIsMPHIn);
            if (isSaved)
            {
                nRes = AlgorithWrapper.Calculate(m_pAlgInterface, inifileName, "", 0);
                if (nRes == 0)
                {
                    // The output holds 5 floats plus 3 per X column; for XDimSize 128 that is 389
                    // floats, or 1556 bytes. If the reported size differs, nothing is copied and
                    // ResultedData stays null while 0 is still returned.
                    int sz = 5 + m_param.XDimSize * 3;
                    float[] psData = new float[sz];

                    int dataSize = Marshal.SizeOf(psData[0]) * sz;
                    IntPtr ptr = IntPtr.Zero;
                    int psDataOutSize = 0;

                    AlgorithWrapper.GetOutput(m_pAlgInterface, ref ptr, ref psDataOutSize);
                    if (psDataOutSize == dataSize)
                    {
                        Marshal.Copy(ptr, psData, 0, sz);
                        ResultedData = psData;
                    }
                }
            }
            else
            {
                nRes = -1;
            }

            return nRes;
        }
               
        /// <summary>
        /// Applies the instance's rescale slope and intercept to each frame and sums the chosen
        /// frames. The sum is then stretched linearly onto 0..65535 in a new single-frame instance
        /// that keeps the source pixel spacing.
        /// </summary>
        public NovelInstance composingFrames(NovelInstance inst, int nFrameStart, int nFrameEnd)
        {
            double rescale_slope = 1.0;
            double rescale_intercept = 0.0;
            CommonDicomDefine.getScaleInfo(inst, ref rescale_slope, ref rescale_intercept);

            List<NovelFrame> frames = inst.GetFrame_NM();
            ushort[] buffer = new ushort[inst.Width * inst.Height];

            double[] buffer_sum = new double[buffer.Length];
            for (int k = 0; k < buffer_sum.Length; k++)
                buffer_sum[k] = 0.0;

            // The start is clamped to 0 and the loop stops at the last frame; nFrameEnd is
            // inclusive, and a start past the end sums nothing.
            for (int i = nFrameStart < 0 ? 0 : nFrameStart; i <= nFrameEnd && i < frames.Count; i++)
            {
                float[] buffer_tmp = Utils2020.utils.ushort2float(frames[i].GetPixelData<ushort>(), (float)rescale_slope, (float)rescale_intercept);

                for (int k = 0; k < buffer_sum.Length; k++)
                {
                    buffer_sum[k] = buffer_sum[k] + buffer_tmp[k];
                }
            }

            // The small addition keeps range above zero when all sums are equal, and keeps the top
            // ratio just under 1. For sums 10..110 the range is 100.00001, a sum of 60 becomes
            // 32767 and 110 becomes 65534.
            double max_data = buffer_sum.Max()+0.00001;
            double min_data = buffer_sum.Min();
            double range = max_data - min_data;
            for (int k = 0; k < buffer.Length; k++)
            {
                buffer[k] = (ushort)(65535.0 * (buffer_sum[k] - min_data) / range);
            }

            NovelInstance instNew = new NovelInstance("sumed", null);

            instNew.CreateImage<ushort>(inst.Width, inst.Height, 16, 16, 15, false, buffer, inst.PixelSpacing, null, null, 1, 0.0);

            return instNew;
        }
    }
}
