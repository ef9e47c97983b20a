// Stand-in for the imaging platform's image objects (NovelImageObjectNS) and its DICOM file API
// (DicomFileAPI), which can't be had here. They hold what the platform would read from DICOM
// files; nothing is parsed: whoever builds an instance sets its values.
using System;
using System.Collections.Generic;
using System.Linq;

using DicomFileAPI.NM;
using NovelAnnoModule;

namespace NovelImageObjectNS
{
    /// <summary>
    /// Instance, series and study: each one's parent is the next.
    /// </summary>
    public class NovelImageContainer
    {
        public NovelImageContainer(NovelImageContainer parent)
        {
            ParentImageContainer = parent;
        }

        public NovelImageContainer ParentImageContainer { get; }
    }

    public class NovelStudy : NovelImageContainer
    {
        public NovelStudy() : base(null)
        {
        }
    }

    public class NovelSeries : NovelImageContainer
    {
        internal List<NovelInstance> m_instances = new List<NovelInstance>();

        public NovelSeries(NovelStudy parent) : base(parent)
        {
        }

        public int GetInstanceCount()
        {
            return m_instances.Count;
        }

        public NovelInstance GetInstanceAt(int i)
        {
            return m_instances[i];
        }
    }

    public class NovelFrame
    {
        Array m_pixels;

        internal NovelFrame(Array pixels)
        {
            m_pixels = pixels;
        }

        public T[] GetPixelData<T>()
        {
            return (T[])m_pixels;
        }
    }

    public class NMDetectorInfo
    {
        public string[] ImagePositionPatient { get; set; }
        public string[] CollimatorNames { get; set; }
        public double dAngularStep { get; set; }
        public double TotalScanArc { get; set; }
    }

    public class NMDetectorModule
    {
        public List<NMDetectorInfo> listDetectorInfoSQ { get; } = new List<NMDetectorInfo>();
    }

    public class NovelInstance : NovelImageContainer
    {
        Array m_pixels = null;
        NovelAnnoContainer m_annoContainer = null;

        /// <summary>
        /// An instance whose parent is a series is added to that series.
        /// </summary>
        public NovelInstance(string sopInstanceUID, NovelImageContainer parent) : base(parent)
        {
            SOPInstanceUID = sopInstanceUID;
            (parent as NovelSeries)?.m_instances.Add(this);
        }

        public string SOPInstanceUID { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Row spacing, then column spacing, in mm; null when the image has none.
        /// </summary>
        public double[] PixelSpacing { get; set; }
        public double RescaleSlope { get; set; } = 1.0;
        public double RescaleIntercept { get; set; } = 0.0;

        public object DcmFileObj { get; set; }
        public NMDetectorModule nMDetectorModule { get; set; }

        // The values that Utils2020.utils' getters return.
        public double SliceThickness { get; set; }
        public List<string> IsotopeNames { get; set; }
        public double EffectiveEnergy { get; set; }
        public string AcqMode { get; set; }
        public string[] ReconMethod { get; set; }
        public int NumOfViews { get; set; }

        public NovelAnnoContainer AnnoContainer
        {
            get { return m_annoContainer ?? (m_annoContainer = new NovelAnnoContainer()); }
        }

        public int GetFrameCount()
        {
            return m_pixels == null ? 0 : m_pixels.Length / (Width * Height);
        }

        /// <summary>
        /// All frames, one after another.
        /// </summary>
        public T[] GetPixelData<T>()
        {
            return (T[])m_pixels;
        }

        public List<NovelFrame> GetFrame_NM()
        {
            List<NovelFrame> frames = new List<NovelFrame>();
            int frameSize = Width * Height;
            for (int i = 0; i < GetFrameCount(); i++)
            {
                Array frame = Array.CreateInstance(m_pixels.GetType().GetElementType(), frameSize);
                Array.Copy(m_pixels, i * frameSize, frame, 0, frameSize);
                frames.Add(new NovelFrame(frame));
            }
            return frames;
        }

        /// <summary>
        /// The frame count is pixels.Length / (width * height).
        /// </summary>
        public void CreateImage<T>(int width, int height, int bitsAllocated, int bitsStored, int highBit, bool isSigned, T[] pixels,
            double[] pixelSpacing, double[] imagePosition, double[] imageOrientation, double rescaleSlope, double rescaleIntercept)
        {
            Width = width;
            Height = height;
            m_pixels = pixels;
            PixelSpacing = pixelSpacing;
            RescaleSlope = rescaleSlope;
            RescaleIntercept = rescaleIntercept;
        }
    }

    public static class CommonDicomDefine
    {
        public static void getScaleInfo(NovelInstance inst, ref double slope, ref double intercept)
        {
            slope = inst.RescaleSlope;
            intercept = inst.RescaleIntercept;
        }
    }

    public static class MPHDicomDefine
    {
        /// <summary>
        /// True when a collimator name of the instance's detectors holds "MPH".
        /// </summary>
        public static bool IsMPH(NovelInstance inst)
        {
            return inst.nMDetectorModule?.listDetectorInfoSQ.Any(d => d.CollimatorNames?.Any(c => c.Contains("MPH")) == true) == true;
        }
    }
}

namespace DicomFileAPI
{
    public interface IDicomFileNMBase
    {
        NMIsotopeModule fodicomNMIsotopeModule { get; }
    }

    public class DicomFileNM : IDicomFileNMBase
    {
        public NMIsotopeModule fodicomNMIsotopeModule { get; } = new NMIsotopeModule();
    }
}

namespace DicomFileAPI.NM
{
    public class EneryWindowItem
    {
        public string EnergyWindowName { get; set; }
    }

    public class NMIsotopeModule
    {
        public List<EneryWindowItem> EneryWindowInfoSQ { get; } = new List<EneryWindowItem>();

        public List<EneryWindowItem> GetEneryWindowInfoSQ()
        {
            return EneryWindowInfoSQ;
        }
    }
}

namespace DicomFileAPI.CT
{
    public class CTImageModuleInfo
    {
        public string KVP { get; set; }
        public string XRayTubeCurrent { get; set; }
        public string[] ConvolutionKernel { get; set; }
    }

    public interface IDicomFileCT
    {
        CTImageModuleInfo GetCTImageModuleInfo();
    }

    public class DicomFileCT : IDicomFileCT
    {
        public CTImageModuleInfo CTImageModule { get; } = new CTImageModuleInfo();

        public CTImageModuleInfo GetCTImageModuleInfo()
        {
            return CTImageModule;
        }
    }
}
