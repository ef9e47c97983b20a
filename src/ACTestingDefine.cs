/*
 * Command and step identifiers shared by the activity's processing steps and panel commands.
 */
using Utils2020;

using NovelImageObjectNS;

namespace QcAttenCorrectionTesting
{
    public class ACTestingDefine
    {
        public const string UpdateImage = "Update_Image";
        public const string Calc = "Calc";
        public const string ReCalc = "ReCalc";
    }
}
