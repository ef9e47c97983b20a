/*
 * Maps result codes to a pair of messages, Chinese first and English second, for display after a
 * calculation fails.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QcAttenCorrectionTesting
{
    class CoreDefine
    {
        /// <summary>
        /// -1 and -2 are the codes ACTProcessUnit.calculate returns by itself; the other entries
        /// cover values passed through from the algorithm call.
        /// </summary>
        public static Dictionary<int, Tuple<string, string>> ErrorCodeMapper { get; } = new Dictionary<int, Tuple<string, string>>()
        {
            {0x607E0000 , new Tuple<string, string>("无法打开参数文件","Unable to open parameter file") },
            {0x607E0001 , new Tuple<string, string>("读入图像数据文件失败","Failed to read image data file.") },
            {0x607E0002 , new Tuple<string, string>("读入配置参数失败","Failed to read configuration parameters") },
            {0x607E0003 , new Tuple<string, string>("读入ROI的中心坐标失败","Failed to read center coordinates of ROI!") },
            {0x607E0004 , new Tuple<string, string>("读入ROI的半径失败","Failed to read  the radius of ROI !") },
            {0x607E0005 , new Tuple<string, string>("采集到的模型层数过少","Too few model layers are collected !") },
            {0x607E0006 , new Tuple<string, string>("平均背景ROI计数错误","Average background ROI count error!") },
            {0x607E0007 , new Tuple<string, string>("衰减校正非均匀性正向计算错误","Error in forward calculation of attenuation correction nonuniformity.") },
            {0x607E0008 , new Tuple<string, string>("衰减校正非均匀性负向计算错误","Negative calculation error of attenuation correction nonuniformity") },
            {1,new Tuple<string, string>("不在空闲状态，没有准备好","Not in idle state, not ready") },
            {-1,new Tuple<string, string>("准备参数文件时发生错误","failed to prepare param file") },
            {-2,new Tuple<string, string>("ROI文件不存在","ROI File missing") },
        };
    }
}
