/*
 * Builds the algorithm's ini parameter file by copying a template line by line. Each line that
 * starts with a known key is replaced by that key, the matching ACTestingParam value and a closing
 * semicolon. The MPH flag picks which of two templates in the algorithm template folder is read,
 * and lines without a key pass through unchanged.
 */
using System;
using System.Text;

using System.IO;
using System.Windows;

using NovelPathHelper;




namespace QcAttenCorrectionTesting
{
    class ACTestParam_InputFile
    {
        #region enum
        /// <summary>
        /// Each value indexes ACT_SETTING_STRING, so both must keep the same order;
        /// ACT_TOTAL_NUMBER gives the array length.
        /// </summary>
        enum ACT
        {
            InSPECTBinFilePath = 0, //体层数据文件名
            TxtCoordinatesPath = 1, //ROI文件名
            RawFrameDataOffset = 2, //体层数据文件起始偏置
            SPECTXDimSize = 3, //体素X方向上的尺寸
            SPECTYDimSize = 4, //体素Y方向上的尺寸
            SPECTZSlices = 5,  //体素Z方向上的尺寸
            SPECTXPixelSize = 6, //体素X方向上的物理尺寸
            SPECTYPixelSize = 7, //体素Y方向上的物理尺寸
            SPECTZPixelSize = 8, //体素Z方向上的物理尺寸

            ACT_TOTAL_NUMBER
        };
        #endregion

        #region Member Variables
        /// <summary>
        /// Each key ends in a space that is trimmed for matching but kept when written, so output
        /// lines read 'key:= value;'.
        /// </summary>
        public static readonly string[] ACT_SETTING_STRING = new string[(int)ACT.ACT_TOTAL_NUMBER] {
                "InSPECTBinFilePath:= ",        
                "TxtCoordinatesPath:= ",                
                "RawFrameDataOffset:= ",
                "SPECTXDimSize:= ",
                "SPECTYDimSize:= ",
                "SPECTZSlices:= ",
                "SPECTXPixelSize:= ",
                "SPECTYPixelSize:= ",
                "SPECTZPixelSize:= ",                
        };
        #endregion

        #region main function
        public static bool SaveACTestingParamInputFile(string fileName, ACTestingParam param, bool bIsMPHIn = false)
        {
            string strSourcePath = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath;
            string strFileName = bIsMPHIn ? @"SPECTAtenuationCrrectionMPH.ini" : @"SPECTAtenuationCrrection.ini";

            strSourcePath = Path.Combine(strSourcePath, strFileName);

            using (StreamReader sr = new StreamReader(strSourcePath, Encoding.Default))
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                string line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    bool isSettingFound = false;
                    // Only spaces are trimmed, so a line indented with tabs is not recognised and
                    // is copied as it is.
                    string src = line.Trim(' ');
                    for (int i = 0; i < (int)ACT.ACT_TOTAL_NUMBER; i++)
                    {
                        string cmpstring = ACT_SETTING_STRING[i].Trim(' ');
                        // This is a prefix match, and the rest of the template line, including any
                        // value there, is discarded. With XDimSize 128, '  SPECTXDimSize:= 64;'
                        // becomes 'SPECTXDimSize:= 128;'.
                        if (src.StartsWith(cmpstring))
                        {
                            isSettingFound = true;

                            ACT idx = (ACT)i;
                            sw.Write(ACT_SETTING_STRING[i]);

                            switch (idx)
                            {
                                case ACT.InSPECTBinFilePath:sw.Write(param.RawPixelBuffer); break;
                                case ACT.TxtCoordinatesPath: sw.Write(param.ROIFile); break;
                                case ACT.RawFrameDataOffset: sw.Write(param.RawPixelBufferOffset); break;                            
                                case ACT.SPECTXDimSize: sw.Write(param.XDimSize); break;
                                case ACT.SPECTYDimSize: sw.Write(param.YDimSize); break;
                                case ACT.SPECTZSlices: sw.Write(param.ZDimSize); break;
                                case ACT.SPECTXPixelSize: sw.Write(param.XPixelSize); break;
                                case ACT.SPECTYPixelSize: sw.Write(param.YPixelSize); break;
                                case ACT.SPECTZPixelSize: sw.Write(param.ZPixelSize); break;                           
                                default: break;
                            }
                            sw.Write(";\n");
                            // The first matching key wins; later keys are not tried for this line.
                            break;
                        }
                    }
                    if (!isSettingFound)
                    {
                        // Copied lines always end with a bare newline, whatever ending the
                        // template used.
                        sw.Write(line + "\n");
                    }
                }

                sw.Flush();
                sw.Close();
                fs.Close();
                sr.Close();
            }

            // Every path that returns gives true; read or write failures surface as exceptions.
            return true;
        }

        #endregion

    }
}
