/*
 * Puts a SPECT volume and a CT volume into the embedded fusion control for joint viewing.
 * setProjectionData builds both volumes from raw double arrays with origins at zero. setDataSrc
 * builds them from DICOM objects, using the SPECT image position and spacing. The two methods pass
 * the volumes to updateFusionData in opposite order.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using NovelImageObjectNS;
using Novel3DModel;
using FusionRegister4AC;
using Utils2020;

namespace QcAttenCorrectionTesting
{
    /// <summary>
    /// FusionView.xaml 的交互逻辑
    /// </summary>
    public partial class FusionView : UserControl
    {
        Novel3DVolumeModel m_volSPECT=null;
        Novel3DVolumeModel m_volCT=null;

        Novel3DVolumeModel VolumeSPECT { get => m_volSPECT; }
        Novel3DVolumeModel VolumeCT { get => m_volCT; }

        public FusionView()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control.
            this.DataContext = this;

            this.MinWidth = 512;
            this.MinHeight = 768;
        }

        public void setProjectionData(double[] pixelDataSPECT, int[] dimsSPECT, double[] pixelSpacingsSPECT, double[] pixelDataCT, int[] dimsCT, double[] pixelSpacingsCT)
        {
            // Dimensions are cast to ushort, so each must fit in 16 bits, and pixels are converted
            // from double to ushort before loading.
            m_volSPECT = new Novel3DVolumeModel((ushort)dimsSPECT[0], (ushort)dimsSPECT[1], (ushort)dimsSPECT[2], 16, 16, false, true);
            m_volSPECT.OriginX = 0;
            m_volSPECT.OriginY = 0;
            m_volSPECT.OriginZ = 0;

            m_volSPECT.PixelSpacing_X = (pixelSpacingsSPECT[0]);
            m_volSPECT.PixelSpacing_Y = (pixelSpacingsSPECT[1]);
            m_volSPECT.PixelSpacing_Z = (pixelSpacingsSPECT[2]);

            m_volSPECT.SetAllImageData(Utils2020.utils.double2ushort(pixelDataSPECT), true);

            m_volCT = new Novel3DVolumeModel((ushort)dimsCT[0], (ushort)dimsCT[1], (ushort)dimsCT[2], 16, 16, false, true);
            m_volCT.OriginX = 0;
            m_volCT.OriginY = 0;
            m_volCT.OriginZ = 0;

            m_volCT.PixelSpacing_X = (pixelSpacingsCT[0]);
            m_volCT.PixelSpacing_Y = (pixelSpacingsCT[1]);
            m_volCT.PixelSpacing_Z = (pixelSpacingsCT[2]);

            m_volCT.SetAllImageData(Utils2020.utils.double2ushort(pixelDataCT), true);


            // SPECT is the first data set and CT the second, matching the titles set below.
            fusionView.updateFusionData(m_volSPECT, m_volCT);
            fusionView.TitleOf1stData = "SPECT";
            fusionView.TitleOf2ndData = "CT";
        }

        public void setDataSrc(NovelInstance reconedSpect, NovelSeries seriesCT)
        {
            try
            {
                Novel3DVolumeModel volumeCT = VolumeCreator.createCTVolume(seriesCT, false);

                // The origin comes from the first detector entry's image position, parsed from its
                // three text values.
                string[] ImagePositionPatient = reconedSpect.nMDetectorModule.listDetectorInfoSQ[0].ImagePositionPatient;
                double[] origin = new double[3] { Convert.ToDouble(ImagePositionPatient[0]), Convert.ToDouble(ImagePositionPatient[1]), Convert.ToDouble(ImagePositionPatient[2]) };
                // DICOM pixel spacing lists row spacing first, then column spacing, so index 1 is
                // the X step and index 0 the Y step; Z uses the slice thickness.
                double[] spacing = new double[3] { reconedSpect.PixelSpacing[1], reconedSpect.PixelSpacing[0], Utils2020.utils.getSliceThickness(reconedSpect) };

                Novel3DVolumeModel volumeSpect = VolumeCreator.createSpectVolume(reconedSpect, origin, spacing);
                fusionView.updateFusionData(volumeCT, volumeSpect);
            }
            catch (Exception e)
            {
                // Any failure is only written to the console, and the fusion view keeps its
                // previous data.
                Console.WriteLine(e.Message);


            }


        }




    }
}
