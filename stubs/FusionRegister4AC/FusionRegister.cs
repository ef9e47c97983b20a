// Stand-in for the imaging platform's fusion view (FusionRegister4AC), which can't be had here.
// It keeps the two volumes and their titles; it renders nothing.
using System.Windows.Controls;

using Novel3DModel;

namespace FusionRegister4AC
{
    public class FusionRegister : UserControl
    {
        Novel3DVolumeModel m_1stData = null;
        Novel3DVolumeModel m_2ndData = null;

        public string TitleOf1stData { get; set; }
        public string TitleOf2ndData { get; set; }

        public void updateFusionData(Novel3DVolumeModel first, Novel3DVolumeModel second)
        {
            m_1stData = first;
            m_2ndData = second;
        }
    }
}
