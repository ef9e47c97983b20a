/*
 * Holds the values written into the algorithm's ini file, and writes ROI lists to a text file.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using System.IO;

using NovelImageObjectNS;


using NovelPathHelper;

using AlgorithCSWrapper;

using Utils2020;

using static System.Math;


namespace QcAttenCorrectionTesting
{
    public class ACTestingParam
    {
        /// <summary>
        /// Writes one line per ROI from its first three values with four decimals, so {12.5, 30, 8}
        /// gives '12.5000, 30.0000, 8.0000'. Returns the new file name, or null if anything throws.
        /// </summary>
        public static string generateROIFile(List<double[]> ROIs)
        {
            string filename = @"ROIInfo_"+ DateTime.Now.ToString("yyyyMMddhhmmssfff") +".roi";
            try
            {
                using (StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create)))
                {
                    foreach (var rs in ROIs)
                    {
                        sw.WriteLine(string.Format("{0:F4}, {1:F4}, {2:F4}", rs[0], rs[1], rs[2]));
                    }

                }
            }
            catch
            {
                return null;
            }

            return filename;
        }


        /// <summary>
        /// An empty path means no raw file exists; ACTProcessUnit checks the length before
        /// deleting.
        /// </summary>
        public string RawPixelBuffer = "";

        public string ROIFile = "";      

        public int RawPixelBufferOffset = 0;

        public int XDimSize = 1;

        public int YDimSize = 1;

        public int ZDimSize = 1;

        public double XPixelSize = 1.0;

        public double YPixelSize = 1.0;

        public double ZPixelSize = 1.0;
    }
}
