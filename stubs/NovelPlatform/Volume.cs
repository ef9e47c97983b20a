// Stand-in for the imaging platform's 3-D volume model (Novel3DModel), which can't be had here.
// It keeps a volume's place, spacing and voxels, and builds volumes from CT series and SPECT instances.
using System.Collections.Generic;

using NovelImageObjectNS;

namespace Novel3DModel
{
    public class Novel3DVolumeModel
    {
        ushort[] m_imageData = null;

        public Novel3DVolumeModel(ushort dimX, ushort dimY, ushort dimZ, int bitsAllocated, int bitsStored, bool isSigned, bool b)
        {
        }

        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double OriginZ { get; set; }
        public double PixelSpacing_X { get; set; }
        public double PixelSpacing_Y { get; set; }
        public double PixelSpacing_Z { get; set; }

        public void SetAllImageData(ushort[] data, bool b)
        {
            m_imageData = data;
        }
    }

    public static class VolumeCreator
    {
        /// <summary>
        /// The series' slices, one after another; spacing from the first slice's PixelSpacing
        /// (column, then row) and the slice thickness.
        /// </summary>
        public static Novel3DVolumeModel createCTVolume(NovelSeries series, bool b)
        {
            NovelInstance first = series.GetInstanceAt(0);
            List<ushort> voxels = new List<ushort>();
            for (int i = 0; i < series.GetInstanceCount(); i++)
            {
                voxels.AddRange(series.GetInstanceAt(i).GetPixelData<ushort>());
            }
            Novel3DVolumeModel volume = new Novel3DVolumeModel((ushort)first.Width, (ushort)first.Height, (ushort)series.GetInstanceCount(), 16, 16, false, b);
            volume.PixelSpacing_X = first.PixelSpacing[1];
            volume.PixelSpacing_Y = first.PixelSpacing[0];
            volume.PixelSpacing_Z = first.SliceThickness;
            volume.SetAllImageData(voxels.ToArray(), b);
            return volume;
        }

        /// <summary>
        /// The instance's frames, with that origin and spacing (x, y, z).
        /// </summary>
        public static Novel3DVolumeModel createSpectVolume(NovelInstance inst, double[] origin, double[] spacing)
        {
            Novel3DVolumeModel volume = new Novel3DVolumeModel((ushort)inst.Width, (ushort)inst.Height, (ushort)inst.GetFrameCount(), 16, 16, false, true);
            volume.OriginX = origin[0];
            volume.OriginY = origin[1];
            volume.OriginZ = origin[2];
            volume.PixelSpacing_X = spacing[0];
            volume.PixelSpacing_Y = spacing[1];
            volume.PixelSpacing_Z = spacing[2];
            volume.SetAllImageData(inst.GetPixelData<ushort>(), true);
            return volume;
        }
    }
}
