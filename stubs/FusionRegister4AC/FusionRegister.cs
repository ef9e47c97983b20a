// Stand-in for the imaging platform's fusion view (FusionRegister4AC), which can't be had here.
// It keeps the two volumes and their titles; it renders nothing.
using System.Windows.Controls;

using Novel3DModel;

namespace FusionRegister4AC
{
    public class FusionRegister : UserControl
    {
        public string TitleOf1stData { get; set; }
        public string TitleOf2ndData { get; set; }
        public Novel3DVolumeModel FirstData { get; private set; }
        public Novel3DVolumeModel SecondData { get; private set; }

        public void updateFusionData(Novel3DVolumeModel first, Novel3DVolumeModel second)
        {
            FirstData = first;
            SecondData = second;
        }
    }
}
