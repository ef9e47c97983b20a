/*
 * Hosts a quality-control panel that shows a frame-summed reconstruction with ROI rectangles for
 * air, water, bone and background, alongside the reconstruction, the CT series and a fusion view.
 * UpdatePanel with UpdateImage runs once the activity holds both a reconstructed and a projection
 * instance. It sums frames through ProcessUnit.composingFrames, places ROIs in generateROIs,
 * writes them with ACTestingParam.generateROIFile and stores the path in ProcessUnit.ROIFile. It
 * also fills the acquisition table. The Calc button (onCalc) reads the rectangles back by colour,
 * rewrites the file and requests ReCalc. UpdatePanel with Calc then shows ProcessUnit.ResultedData
 * as five percentages and three curves.
 */
using DicomFileAPI;
using DicomFileAPI.CT;
using DicomFileAPI.NM;
using FusionRegister4AC;
using NovelAnnoModule;
using NovelGeneralFactoryNS;
using NovelImageInterface;
using NovelImageObjectNS;
using NovelMedical.Curves.Common;
using NovelMedical.Curves.Plotter.Base;
using NovelProtocolInterface;
using QcAttenCorrectionTesting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Utils2020;

namespace QcAttenCorrectionTesting
{
    /// <summary>
    /// ACTesting.xaml 的交互逻辑
    /// </summary>
    public partial class ACTesting : UserControl, INovelActivityDisplayWidget, INovelAnnoControllerEvent
    {
        /// <summary>
        /// View model bound as DataContext; generateROIs lowers its diameter and ROI count for the
        /// MPH case.
        /// </summary>
        private ACViewMode _acViewMode;

        /// <summary>
        /// Main window and controller showing the frame-summed image (m_instSumed); every ROI
        /// rectangle is added to and read back from this controller's current image.
        /// </summary>
        private INovelGeneralDrawingWnd m_drawWnd = NovelGeneralFactory.Instance().CreateObject("NovelImageWindow") as INovelGeneralDrawingWnd;
        private INovelGeneralDrawingController m_drawingController = NovelGeneralFactory.Instance().CreateObject("NovelImageController") as INovelGeneralDrawingController;
        /// <summary>
        /// Window and controller showing the unsummed reconstructed instance.
        /// </summary>
        private INovelGeneralDrawingWnd m_drawWnd4Spect = NovelGeneralFactory.Instance().CreateObject("NovelImageWindow") as INovelGeneralDrawingWnd;
        private INovelGeneralDrawingController m_drawingController4Spect = NovelGeneralFactory.Instance().CreateObject("NovelImageController") as INovelGeneralDrawingController;
        /// <summary>
        /// Window and controller showing the CT series.
        /// </summary>
        private INovelGeneralDrawingWnd m_drawWnd4CT = NovelGeneralFactory.Instance().CreateObject("NovelImageWindow") as INovelGeneralDrawingWnd;
        private INovelGeneralDrawingController m_drawingController4CT = NovelGeneralFactory.Instance().CreateObject("NovelImageController") as INovelGeneralDrawingController;
        /// <summary>
        /// Result of the last frame composition; onCalc does nothing while it is null, so Calc has
        /// no effect before an image update or composing range has been applied.
        /// </summary>
        private NovelInstance m_instSumed = null;

        /// <summary>
        /// Wires the three drawing windows into their grids and loads both table templates. The
        /// LEHR result template loaded here is a default that UpdateResultsWidget may replace by
        /// collimator.
        /// </summary>
        public ACTesting()
        {
            InitializeComponent();

            ShareLibraryWPF.StyleChange.TextTextBlock(this);

            // The view model must exist before DataContext is set, so bindings see the default
            // diameter of 30 and 9 ROIs.
            _acViewMode = new ACViewMode();
            this.DataContext = _acViewMode;

            _acViewMode.DDiameter = 30;
            _acViewMode.NumberOfROI = 9;

            // Each window is given its own controller before being placed in the grid; the
            // SizeChanged handlers later size these windows to the grid.
            m_drawWnd.SetDrawingController(m_drawingController, true);
            this.ImageGrid.Children.Add(m_drawWnd as UserControl);

            m_drawWnd4CT.SetDrawingController(m_drawingController4CT, true);
            this.ImageGrid4CT.Children.Add(m_drawWnd4CT as UserControl);

            m_drawWnd4Spect.SetDrawingController(m_drawingController4Spect, true);
            this.ImageGrid4Spect.Children.Add(m_drawWnd4Spect as UserControl);

            // The two tables are keyed by row names such as IsotopeName or DeltaAir that
            // UpdatePanel and UpdateResultsWidget fill in.
            ACTResult.QCValueTableDisplayName = "测试结果";
            ACTResult.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_ACTestingResult_Nema_LEHR_OSEM.xml");
            AcqParam.QCValueTableDisplayName = "采集参数";
            AcqParam.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_AcqParam_Nema.xml");

            (m_drawingController as NovelImageControllerNS.NovelImageController).AnnoController.AnnoControllerEvent = this;
            // The left mouse button gets no tool, so left clicks on the summed image do not start
            // a measurement.
            m_drawingController.LButtonTool = eMOUSETOOLTYPE.NONE;
        }

        ~ACTesting()
        {
        }

        #region INovelActivityWidget实现
        /// <summary>
        /// These annotation callbacks are empty; edits to ROI rectangles take effect only when
        /// onCalc reads them back from the annotation list.
        /// </summary>
        public void OnAnnoCompleted(NovelAnnoObject anno)
        {
        }

        public void OnAnnoUpdated(NovelAnnoObject anno)
        {
        }

        public void OnFinishTextEdit(ref string strEditText)
        {
        }

        public void OnFreshEdit()
        {
        }

        public void OnLBntDbClk(NovelAnnoObject annoObject, Point pt)
        {
        }

        public void OnNewEdit(Point ptVP)
        {
        }

        /// <summary>
        /// Off the UI thread the change is queued with BeginInvoke and applied later, so the caller
        /// returns before visibility changes. Hidden keeps the control's layout space, unlike
        /// Collapsed.
        /// </summary>
        public void Show(bool bShow)
        {
            //Control必须使用Dispatcher来操作界面
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                if (bShow)
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = Visibility.Visible; }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new ShowDelegate(() => { this.Visibility = Visibility.Hidden; }));
                }
            }
            else
            {
                if (bShow)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Every use casts this to ACTestingActivity; with ?. a different or missing activity
        /// yields null and most steps are skipped.
        /// </summary>
        public INovelActivity Activity
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// UpdateImage refreshes images, ROIs and parameter tables and sets whether Calc is
        /// enabled. Calc only redraws results. Any other string is ignored.
        /// </summary>
        public void UpdatePanel(string updateContent)
        {
            if (updateContent == ACTestingDefine.UpdateImage)
            {
                // Stays false unless both instances are present, so the Calc button is disabled
                // when the image data is incomplete.
                bool bCanCalc = false;
                if ((Activity as ACTestingActivity)?.ReconedInst != null && (Activity as ACTestingActivity)?.ProjectionInst != null)
                {
                    NovelInstance projInst = (Activity as ACTestingActivity).ProjectionInst;
                    NovelInstance inst = (Activity as ACTestingActivity).ReconedInst;
                    NovelSeries ctSeries = (Activity as ACTestingActivity).CTSeries;
                    // Last frame index used as the default composing range; for example, 64 frames
                    // give a range of 0 to 63.
                    int endFrameIdx = (int)(inst.GetFrameCount() - 1);
                    // The range sliders are UI elements, so from a worker thread they are set
                    // through the dispatcher; the rest of this method continues without waiting
                    // for that.
                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                    {
                        this.Dispatcher.BeginInvoke
                              (new ShowDelegate(() =>
                              {
                                  StartFrameIdx.Value = 0;
                                  StartFrameIdx.Maximum = endFrameIdx;
                                  EndFrameIdx.Value = endFrameIdx;
                                  EndFrameIdx.Maximum = endFrameIdx;
                              }));
                    }
                    else
                    {
                        StartFrameIdx.Value = 0;
                        StartFrameIdx.Maximum = endFrameIdx;
                        EndFrameIdx.Value = endFrameIdx;
                        EndFrameIdx.Maximum = endFrameIdx;
                    }

                    // Sums the full frame range by default; onApplyComposingRange later recomposes
                    // a user-chosen range with the same call.
                    m_instSumed = (Activity as ACTestingActivity)?.ProcessUnit?.composingFrames(inst, 0, endFrameIdx);

                    // Each controller gets its object before the windows are invalidated, so the
                    // repaint shows the new data.
                    m_drawingController?.SetDrawingObject(m_instSumed);
                    m_drawingController4CT?.SetDrawingObject(ctSeries);

                    m_drawingController4Spect?.SetDrawingObject(inst);

                    m_drawWnd?.InvalidateDrawingWnd();
                    m_drawWnd4CT?.InvalidateDrawingWnd();
                    m_drawWnd4Spect?.InvalidateDrawingWnd();

                    // PixelSpacing holds row spacing then column spacing. Swapping them puts the
                    // column (x) spacing first, which is how generateROIs indexes it. Without pixel
                    // spacing, the projection's first spacing value is used for both.
                    generateROIs(inst.Width, inst.Height, inst.PixelSpacing == null ? new double[] { projInst.PixelSpacing[0], projInst.PixelSpacing[0] } : new double[] { inst.PixelSpacing[1], inst.PixelSpacing[0] });

                    //放射性同位素名称，探头描述，准直器名称，通过能量
                    NovelStudy nms = (projInst.ParentImageContainer.ParentImageContainer as NovelStudy);

                    // Isotope names are joined with commas and the trailing comma is trimmed; for
                    // example, ["Tc99m"] gives "Tc99m," and then "Tc99m". A null list leaves the
                    // row empty.
                    List<string> listIsotopeNames = utils.getIsotopeNames(projInst);
                    string isotopeName = "";
                    if (listIsotopeNames != null)
                    {
                        foreach (string isotopeTemp in listIsotopeNames)
                        {
                            isotopeName += isotopeTemp + ',';
                        }
                    }
                    // Detector info supplies collimator names, angular step and scan arc for
                    // several rows below.
                    var dtInfo = utils.getDetectorInfo(projInst);
                    var collimatorInfo = dtInfo.CollimatorNames;
                    double effEnergy = utils.getEffectiveEnergy(projInst);
                    AcqParam.SetTableParam("IsotopeName", "ContentValue", isotopeName.Trim(new char[] { ',' }));
                    // Records when the parameters were gathered, not when the data was acquired.
                    AcqParam.SetTableParam("CalcTime", "ContentValue", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    AcqParam.SetTableParam("AcqMode", "ContentValue", utils.getAcqMode(projInst));

                    // Reconstruction method names are joined the same comma-trimmed way as the
                    // isotope names.
                    string[] rcmdMethod = utils.getReconMethod(inst);
                    string strRcmd = "";
                    if (rcmdMethod != null)
                    {
                        foreach (string strTemp in rcmdMethod)
                        {
                            strRcmd += strTemp + ',';
                        }
                    }
                    AcqParam.SetTableParam("ReconMethod", "ContentValue", strRcmd.Trim(new char[] { ',' })); //重建算法
                    //获取核医学能窗信息
                    List<EneryWindowItem> eneryWindowInfo = (projInst?.DcmFileObj as IDicomFileNMBase)?.fodicomNMIsotopeModule?.GetEneryWindowInfoSQ();
                    // A null list makes the lifted comparison false, so the energy-window row is
                    // left unchanged; only the first window's name is shown.
                    if (eneryWindowInfo?.Count > 0)
                    {
                        AcqParam.SetTableParam("EnergyWindow", "ContentValue", eneryWindowInfo[0].EnergyWindowName);
                    }

                    AcqParam.SetTableParam("Dimensions", "ContentValue", string.Format("{0:D}X{1:D}X{2:D}", inst.Width, inst.Height, inst.GetFrameCount()));
                    // Unlike the ROI call, pixel size here keeps PixelSpacing's own order. Without
                    // spacing on the reconstruction, the projection's first value fills both
                    // in-plane entries; slice thickness comes from the reconstruction.
                    double[] pixelSize = new double[] { inst.PixelSpacing == null ? projInst.PixelSpacing[0] : inst.PixelSpacing[0], inst.PixelSpacing == null ? projInst.PixelSpacing[0] : inst.PixelSpacing[1], utils.getSliceThickness(inst) };

                    AcqParam.SetTableParam("PixelSize", "ContentValue", string.Format("{0:F2}X{1:F2}X{2:F2}",
                        pixelSize[0], pixelSize[1], pixelSize[2]));


                    AcqParam.SetTableParam("AngularStep", "ContentValue", string.Format("{0:F2}", dtInfo.dAngularStep));
                    AcqParam.SetTableParam("NumOfAngles", "ContentValue", string.Format("{0:D}", utils.getNumOfViews(projInst)));
                    AcqParam.SetTableParam("ScanArc", "ContentValue", string.Format("{0:F2}", dtInfo.TotalScanArc));
                    string strCollimators = "";
                    foreach (var collimatorName in collimatorInfo)
                    {
                        strCollimators += collimatorName;
                    }
                    AcqParam.SetTableParam("CollimatorType", "ContentValue", strCollimators);

                    //CT情况
                    var ctInst = ctSeries.GetInstanceAt(0);
                    // KVP is padded in the DICOM element, so spaces and NUL characters are trimmed
                    // before display; a missing value leaves the row unchanged.
                    string kvpValue = (ctInst?.DcmFileObj as IDicomFileCT)?.GetCTImageModuleInfo()?.KVP;
                    kvpValue = kvpValue?.Trim(new char[] { ' ', '\0' });
                    if (kvpValue != null)
                    {
                        AcqParam.SetTableParam("CTKVP", "ContentValue", kvpValue);
                    }

                    // Tube current is shown untrimmed and only when present.
                    string strTubeCurrent = (ctInst?.DcmFileObj as IDicomFileCT)?.GetCTImageModuleInfo()?.XRayTubeCurrent;
                    if (strTubeCurrent != null)
                        AcqParam.SetTableParam("CTTubeCurrent", "ContentValue", strTubeCurrent);

                    // CT dimensions use the first instance's size and the number of instances in
                    // the series as depth.
                    AcqParam.SetTableParam("CTDims", "ContentValue", string.Format("{0:D}X{1:D}X{2:D}", ctInst.Width, ctInst.Height, ctSeries.GetInstanceCount()));
                    // Reuses the array: when the CT instance has no pixel spacing, the SPECT
                    // in-plane values just written to the table serve as its fallback.
                    pixelSize = new double[] { ctInst.PixelSpacing == null ? pixelSize[0] : ctInst.PixelSpacing[0], ctInst.PixelSpacing == null ? pixelSize[1] : ctInst.PixelSpacing[1], utils.getSliceThickness(ctSeries) };
                    AcqParam.SetTableParam("CTPixelSize", "ContentValue",
                                                                string.Format("{0:F2}X{1:F2}X{2:F2}", pixelSize[0], pixelSize[1], pixelSize[2]));
                    // Kernel names are joined with a trailing space that is not trimmed.
                    string[] ctReconMethod = (ctInst?.DcmFileObj as IDicomFileCT)?.GetCTImageModuleInfo()?.ConvolutionKernel;
                    if (ctReconMethod != null)
                    {
                        string strTemp = "";
                        foreach (string reconMethod in ctReconMethod)
                        {
                            strTemp += reconMethod + ' ';
                        }
                        AcqParam.SetTableParam("CTReconMethod", "ContentValue", strTemp);
                    }
                    (Activity as ACTestingActivity)?.ProcessUnit?.updateParam(inst, projInst);

                    // Set only after all table rows and the processing parameters are updated.
                    bCanCalc = true;


                    // A fresh FusionView replaces the old one on every image update, bound to the
                    // reconstruction and CT series.
                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                    {
                        this.Dispatcher.BeginInvoke(
                          (new ShowDelegate(() =>
                          {
                              grid4FusionView.Children.Clear();
                              FusionView fv = new FusionView();
                              fv.setDataSrc(inst, ctSeries);

                              grid4FusionView.Children.Add(fv);
                          })));
                    }
                    else
                    {
                        grid4FusionView.Children.Clear();
                        FusionView fv = new FusionView();
                        fv.setDataSrc(inst, ctSeries);

                        grid4FusionView.Children.Add(fv);
                    }
                }

                // Runs whether or not the data was complete, so a partial update disables Calc
                // again.
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.BeginInvoke(
                      (new ShowDelegate(() =>
                      {
                          btnCalc.IsEnabled = bCanCalc;
                      })));
                }
                else
                {
                    btnCalc.IsEnabled = bCanCalc;
                }
            }
            else if (updateContent == ACTestingDefine.Calc)
            {
                // Reads ProcessUnit.ResultedData; nothing is shown if it is null.
                UpdateResultsWidget();
            }
        }

        /// <summary>
        /// Parameterless delegate used to marshal UI work to the dispatcher thread.
        /// </summary>
        private delegate void ShowDelegate();

        #endregion


        /// <summary>
        /// Result layout: indices 0 to 4 are the air, water and bone deltas and the maximum and
        /// minimum nonuniformity; the rest are curve points for UpdateCurve.
        /// </summary>
        private void UpdateResultsWidget()
        {
            float[] fCurveValue = (Activity as ACTestingActivity)?.ProcessUnit?.ResultedData;
            if (fCurveValue != null)
            {
                // The curve is drawn first; UpdateCurve may skip plotting without stopping the
                // table update below.
                UpdateCurve(fCurveValue);

                NovelInstance projInst = (Activity as ACTestingActivity).ProjectionInst;

                var dtInfo = utils.getDetectorInfo(projInst);
                var collimatorInfo = dtInfo.CollimatorNames;
                string strCollimators = "";
                foreach (var collimatorName in collimatorInfo)
                {
                    strCollimators += collimatorName;
                }
                // The result template is chosen by collimator name substring, in order LEGP, HEGP,
                // MPH; the first match wins and anything else uses LEHR. Loading replaces the
                // table before values are set.
                if (strCollimators.Contains("LEGP"))
                {
                    ACTResult.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_ACTestingResult_Nema_LEGP_OSEM.xml");
                }
                else if (strCollimators.Contains("HEGP"))
                {
                    ACTResult.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_ACTestingResult_Nema_HEGP_OSEM.xml");
                }
                else if (strCollimators.Contains("MPH"))
                {
                    ACTResult.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_ACTestingResult_Nema_MPH_PLOS.xml");
                }
                else {
                    ACTResult.LoadTableDataTemplateFile(@"..\Config\QCConfig\AttenCorrectionTesting\QC_ACTestingResult_Nema_LEHR_OSEM.xml");
                }
                // Fractions are shown as percentages with four decimals; for example, 0.0123
                // becomes "1.2300".
                ACTResult.SetValueData("DeltaAir", string.Format("{0:F4}", fCurveValue[0] * 100d));
                ACTResult.SetValueData("DeltaWater", string.Format("{0:F4}", fCurveValue[1] * 100d));
                ACTResult.SetValueData("DeltaBone", string.Format("{0:F4}", fCurveValue[2] * 100d));
                ACTResult.SetValueData("ACNonuniformityMax", string.Format("{0:F4}", fCurveValue[3] * 100d));
                ACTResult.SetValueData("ACNonuniformityMin", string.Format("{0:F4}", fCurveValue[4] * 100d));
            }
        }

        /// <summary>
        /// Draws air, water and bone curves from the values after the first five, split into three
        /// equal blocks.
        /// </summary>
        protected void UpdateCurve(float[] fCurveValue)
        {
            var chartInfo = new NovelCurveStruct.NovelCurveChartInfo();
            chartInfo.CurveTitle = "计数率特性曲线";
            chartInfo.XMinValue = 0;
            chartInfo.YMinValue = -50;

            List<NovelCurveStruct.NovelCurveInfo> liCInfos = new List<NovelCurveStruct.NovelCurveInfo>();
            var curveInfo0 = new NovelCurveStruct.NovelCurveInfo();
            curveInfo0.CurveColor = Brushes.Magenta;
            curveInfo0.Name = "空气";
            // Points per curve; for example, 35 values give (35-5)/3 = 10. Fewer than five points
            // per curve draws nothing.
            int nNum = (fCurveValue.Count() - 5) / 3;
            if (nNum < 5)
                return;
            curveInfo0.CurvePointCollection = new List<PointC>();
            // Air uses indices 5 to nNum+4, with X counted from 0 in each block.
            for (int nx = 5; nx < nNum + 5; nx++)
            {
                PointC pc = new PointC();
                pc.X = nx - 5;
                pc.Y = fCurveValue[nx];
                curveInfo0.CurvePointCollection.Add(pc);
            }
            liCInfos.Add(curveInfo0);

            var curveInfo1 = new NovelCurveStruct.NovelCurveInfo();
            curveInfo1.CurveColor = Brushes.SpringGreen;
            curveInfo1.Name = "水";
            curveInfo1.CurvePointCollection = new List<PointC>();
            // Water uses the next nNum values; with nNum 10 that is indices 15 to 24.
            for (int nx = 5 + nNum; nx < nNum * 2 + 5; nx++)
            {
                PointC pc = new PointC();
                pc.X = nx - 5 - nNum;
                pc.Y = fCurveValue[nx];
                curveInfo1.CurvePointCollection.Add(pc);
            }
            liCInfos.Add(curveInfo1);

            var curveInfo2 = new NovelCurveStruct.NovelCurveInfo();
            curveInfo2.CurveColor = Brushes.Yellow;
            curveInfo2.Name = "骨骼";
            curveInfo2.CurvePointCollection = new List<PointC>();
            // Bone runs to the end, so it takes any remainder; 36 values give nNum 10 and bone 11
            // points, indices 25 to 35.
            for (int nx = 5 + nNum * 2; nx < fCurveValue.Count(); nx++)
            {
                PointC pc = new PointC();
                pc.X = nx - 5 - nNum * 2;
                pc.Y = fCurveValue[nx];
                curveInfo2.CurvePointCollection.Add(pc);
            }
            liCInfos.Add(curveInfo2);

            // Only the points are filled here; the chart's range comes from chartInfo's minimum X
            // of 0 and minimum Y of -50.
            this.Charts4Insertions.AddCurves(liCInfos, chartInfo);
        }

        /// <summary>
        /// 在合成图像上生成各插件及本底的ROI标注，并写入ROI文件
        /// </summary>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="dPixelSpacings"></param>
        private void generateROIs(int nWidth, int nHeight, double[] dPixelSpacings)
        {
            // The diameter is in the same units as the pixel spacing; dividing by spacing below
            // turns it into pixels.
            double dROIDiameter = 30;
            // For MPH a smaller diameter is used and the view model shows 18 and 6 ROIs; the
            // nine-position ring below is still drawn.
            if ((Activity as ACTestingActivity).IsMPHIn())
            {
                dROIDiameter = 18;
                this._acViewMode.DDiameter = 18;
                this._acViewMode.NumberOfROI = 6;
            }
            // Half-sizes in pixels per axis; for example, a diameter of 30 with spacing 4 gives
            // 3.75 pixels each way. Both shapes are built identically.
            MyCircle circle = new MyCircle(dROIDiameter / dPixelSpacings[0] / 2, dROIDiameter / dPixelSpacings[1] / 2);//1ROI对应的正方形
            MyCircle circle4Bright = new MyCircle(dROIDiameter / dPixelSpacings[0] / 2, dROIDiameter / dPixelSpacings[1] / 2);//1ROI对应的正方形

            //清理
            (m_drawingController as NovelImageControllerNS.NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects.Clear();

            var annoController = (m_drawingController as NovelImageControllerNS.NovelImageController)?.AnnoController;
            var annoes = (m_drawingController as NovelImageControllerNS.NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
            // The three tail slots stay last because background entries are inserted at index 0:
            // Count-3 is air, Count-2 water, Count-1 bone. Each entry holds a pixel centre and
            // half the diameter.
            var roiObjs = new List<double[]> { null, null, null };//per ROI: [x,y,r]
            // Nine positions from -30 to 290 degrees in 40-degree steps, on a ring 60 units from
            // the image centre.
            for (int nx = -30; nx < 330; nx += 40)
            {
                // Y is subtracted because image rows grow downwards; with spacing 4 in a 128×128
                // image, 90 degrees gives (64, 64-15) = (64, 49).
                double d = nx * Math.PI / 180.0;
                double[] pt = new double[2] { nWidth / 2.0 + 60 / dPixelSpacings[0] * Math.Cos(d),
                                                                       nHeight / 2.0 - 60 / dPixelSpacings[1] * Math.Sin(d) };
                Point[] pts = null;
                // Only -30, 90 and 210 in this sequence are multiples of 30; they become the bone,
                // air and water ROIs. The other six are background.
                if (nx % 30 == 0)
                {
                    pts = circle4Bright.translate(pt[0], pt[1]);
                }
                else
                {
                    // The centre is the midpoint of the rectangle's two diagonal corners.
                    pts = circle.translate(pt[0], pt[1]);
                    //对应1RIO的外接矩形的对角线上的两个顶点, 按照rect记录
                    roiObjs.Insert(0, new double[3] { (pts[0].X + pts[1].X) * 0.5, (pts[0].Y + pts[1].Y) * 0.5, dROIDiameter / 2 });
                }
                Color clr = Colors.Red;
                string sRoiName = "";
                // Colour and name identify each ROI; onCalc later tells air, water, bone and
                // background apart by colour alone.
                if (-30 == nx)//骨Center的高亮ROI挨着放到最后面
                {
                    clr = Colors.Yellow;
                    sRoiName = "Bone";
                    roiObjs[roiObjs.Count - 1] = new double[3] { (pts[0].X + pts[1].X) * 0.5, (pts[0].Y + pts[1].Y) * 0.5, dROIDiameter / 2 };
                }
                else if (90 == nx)
                {
                    clr = Colors.Magenta;
                    sRoiName = "Air";
                    roiObjs[roiObjs.Count - 3] = new double[3] { (pts[0].X + pts[1].X) * 0.5, (pts[0].Y + pts[1].Y) * 0.5, dROIDiameter / 2 };
                }
                else if (210 == nx)
                {
                    clr = Colors.SpringGreen;
                    sRoiName = "Water";//水Center的高亮ROI挨着放到最后面
                    roiObjs[roiObjs.Count - 2] = new double[3] { (pts[0].X + pts[1].X) * 0.5, (pts[0].Y + pts[1].Y) * 0.5, dROIDiameter / 2 };
                }
                else
                {
                    clr = Colors.Red;
                    sRoiName = $"BK_{nx}";
                }

                // The label is anchored at the rectangle's first corner.
                NovelTextAnnoObject textAnno = new NovelTextAnnoObject(pts[0]);
                textAnno.SetTextValue(sRoiName);
                textAnno.FontColor = clr;

                // Off the UI thread the rectangle is added in a queued delegate; pts, clr and
                // textAnno are declared inside the loop, so each delegate keeps its own values.
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.BeginInvoke(
                          (new ShowDelegate(() =>
                          {
                              annoController?.AddAnnoObject(eAnnoType.RECTANGLE, pts);
                              // The colour, label and locked size are set on the last element of
                              // the annotation list, meaning the rectangle just added.
                              annoes.Last().AnnoColor = clr;
                              annoes.Last().TextAnno = textAnno;
                              annoes.Last().IsLockedAnnoSize = true;
                          })));
                }
                else
                {
                    annoController?.AddAnnoObject(eAnnoType.RECTANGLE, pts);
                    annoes.Last().AnnoColor = clr;
                    annoes.Last().TextAnno = textAnno;
                    annoes.Last().IsLockedAnnoSize = true;
                }
            }

            // Without MPH, three more background ROIs are placed on an inner ring of 25 units, at
            // 30, 150 and 270 degrees.
            if (!(Activity as ACTestingActivity).IsMPHIn())
            {

            for (int nx = 30; nx < 300; nx += 120)//BK_30,BK_150, BK_270围绕BK添加辅助分析方向性的标签
            {
                double d = nx * Math.PI / 180.0;
                // Same ring formula as above with the smaller radius, so these sit between the
                // centre and the outer ring.
                double[] pt = new double[2] { nWidth / 2.0 + 25 / dPixelSpacings[0] * Math.Cos(d),
                                                                       nHeight / 2.0 - 25 / dPixelSpacings[1] * Math.Sin(d) };
                //对应1RIO的外接矩形的对角线上的两个顶点, 按照rect记录
                var pts = circle.translate(pt[0], pt[1]);
                NovelTextAnnoObject textAnno = new NovelTextAnnoObject(pts[0]);
                textAnno.SetTextValue($"BK_{nx}");
                textAnno.FontColor = Colors.Red;

                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.BeginInvoke(
                          (new ShowDelegate(() =>
                          {
                              annoController?.AddAnnoObject(eAnnoType.RECTANGLE, pts);
                              annoes.Last().AnnoColor = Colors.Red;
                              annoes.Last().TextAnno = textAnno;
                              annoes.Last().IsLockedAnnoSize = true;
                          })));
                }
                else
                {
                    annoController?.AddAnnoObject(eAnnoType.RECTANGLE, pts);
                    annoes.Last().AnnoColor = Colors.Red;
                    annoes.Last().TextAnno = textAnno;
                    annoes.Last().IsLockedAnnoSize = true;
                }

                // Inserted at the front like the other background entries, leaving the air, water
                // and bone slots at the end.
                roiObjs.Insert(0, new double[3] { (pts[0].X + pts[1].X) * 0.5, (pts[0].Y + pts[1].Y) * 0.5, dROIDiameter / 2 });
            }
            }

            m_drawWnd?.InvalidateDrawingWnd();

            // The ROI file is written only when all three tail slots are filled, and its path is
            // handed to the processing unit for later calculation.
            if (roiObjs[roiObjs.Count - 1] != null && roiObjs[roiObjs.Count - 2] != null && roiObjs[roiObjs.Count - 3] != null)
            {
                string strFileName = ACTestingParam.generateROIFile(roiObjs);
                (Activity as ACTestingActivity).ProcessUnit.ROIFile = strFileName;
            }
        }

        /// <summary>
        /// 若ROI信息不完整，则不允许计算
        /// 否则，ROI信息会写入ROIFile
        /// 然后通知ACTestingActivity重算
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void onCalc(object sender, RoutedEventArgs e)
        {
            // No composed image means no ROIs to read.
            if (m_instSumed == null)
                return;
            if (m_drawWnd != null)
            {
                var annoes = (m_drawingController as NovelImageControllerNS.NovelImageController)?.GetCurrentImage()?.AnnoContainer?.AnnoObjects;
                // Rebuilt from the current rectangles, so positions the user has moved are used.
                // The radius is half the diameter used in generateROIs: 15 normally, 9 for MPH.
                var roiObjs = new List<double[]> { null, null, null };//per ROI: [x,y,r]
                double dROIDiameter = 15;
                if ((Activity as ACTestingActivity).IsMPHIn())
                    dROIDiameter = 9;
                // Only rectangles count; classification depends only on the colours set in
                // generateROIs.
                foreach (var roiAnno in annoes)
                {
                    if (roiAnno?.AnnoType == eAnnoType.RECTANGLE)
                    {
                        Color? clr = roiAnno?.AnnoColor;
                        // Red rectangles are background and are inserted at the front; the order
                        // among them follows the annotation list in reverse.
                        if ((Color)clr == Colors.Red)
                        {
                            roiObjs.Insert(0, new double[3] { (roiAnno.AnnoCtrlPoints[0].X + roiAnno.AnnoCtrlPoints[1].X) * 0.5, (roiAnno.AnnoCtrlPoints[0].Y + roiAnno.AnnoCtrlPoints[1].Y) * 0.5, dROIDiameter });
                        }
                        else
                        {
                            clr = roiAnno?.AnnoColor;
                            if ((Color)clr == Colors.Magenta)
                            {
                                // Magenta fills the air slot; if several rectangles share a
                                // colour, the last one in the list wins.
                                roiObjs[roiObjs.Count - 3] = new double[3] { (roiAnno.AnnoCtrlPoints[0].X + roiAnno.AnnoCtrlPoints[1].X) * 0.5, (roiAnno.AnnoCtrlPoints[0].Y + roiAnno.AnnoCtrlPoints[1].Y) * 0.5, dROIDiameter };
                            }
                            else
                            {
                                clr = roiAnno?.AnnoColor;
                                if ((Color)clr == Colors.SpringGreen)//水Center的高亮ROI挨着放到最后面
                                {
                                    roiObjs[roiObjs.Count - 2] = new double[3] { (roiAnno.AnnoCtrlPoints[0].X + roiAnno.AnnoCtrlPoints[1].X) * 0.5, (roiAnno.AnnoCtrlPoints[0].Y + roiAnno.AnnoCtrlPoints[1].Y) * 0.5, dROIDiameter };
                                }
                                else
                                {
                                    clr = roiAnno?.AnnoColor;
                                    if ((Color)clr == Colors.Yellow)//骨Center的高亮ROI挨着放到最后面
                                    {
                                        roiObjs[roiObjs.Count - 1] = new double[3] { (roiAnno.AnnoCtrlPoints[0].X + roiAnno.AnnoCtrlPoints[1].X) * 0.5, (roiAnno.AnnoCtrlPoints[0].Y + roiAnno.AnnoCtrlPoints[1].Y) * 0.5, dROIDiameter };
                                    }
                                }
                            }
                        }
                    }
                }

                // Any missing air, water or bone rectangle blocks the calculation and the user is
                // asked to check the ROIs.
                if (roiObjs[roiObjs.Count - 1] != null && roiObjs[roiObjs.Count - 2] != null && roiObjs[roiObjs.Count - 3] != null)
                {
                    string strFileName = ACTestingParam.generateROIFile(roiObjs);
                    // A null file name means writing failed; the file path and recalculation
                    // request are skipped.
                    if (strFileName == null)
                    {
                        MessageBox.Show("写ROI信息到文件时发生错误");
                        return;
                    }
                    (Activity as ACTestingActivity).ProcessUnit.ROIFile = strFileName;
                    (Activity as ACTestingActivity).OnCustomPanelCommand(ACTestingDefine.ReCalc, null);
                }
                else
                {
                    MessageBox.Show("请按照右侧说明核实ROI信息, 当前信息有误");
                }
            }
        }

        /// <summary>
        /// Keeps the drawing window the same size as its grid cell; the two handlers below do the
        /// same for the CT and summed windows.
        /// </summary>
        private void ImageGrid4Spect_SizeChanged(object sender, SizeChangedEventArgs e)
        { 
            m_drawWnd4Spect?.MoveDrawingWnd(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void ImageGrid4CT_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_drawWnd4CT?.MoveDrawingWnd(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        private void ImageGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        { 
            m_drawWnd?.MoveDrawingWnd(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Recomposes the summed image from the slider range and regenerates the default ROIs,
        /// which discards any rectangles the user moved.
        /// </summary>
        private void onApplyComposingRange(object sender, RoutedEventArgs e)
        {
            NovelInstance inst = (Activity as ACTestingActivity)?.ReconedInst;
            if (inst != null)
            {
                int nEndIdx = Convert.ToInt32(EndFrameIdx.Value);
                int nStartIdx = Convert.ToInt32(StartFrameIdx.Value);
                // Reversed bounds are swapped instead of rejected; start 20 and end 5 become 5 to
                // 20.
                if (nStartIdx > nEndIdx)
                {
                    int nTemp = nStartIdx;
                    nStartIdx = nEndIdx;
                    nEndIdx = nTemp;
                }
                m_instSumed = (Activity as ACTestingActivity)?.ProcessUnit?.composingFrames(inst, nStartIdx, nEndIdx);
                m_drawingController?.SetDrawingObject(m_instSumed);
                m_drawWnd?.InvalidateDrawingWnd();

                NovelInstance projInst = (Activity as ACTestingActivity)?.ProjectionInst;
                // Same spacing handling as in UpdatePanel: column spacing first, or the
                // projection's first value for both when the reconstruction has none.
                generateROIs(inst.Width, inst.Height, inst.PixelSpacing == null ? new double[] { projInst.PixelSpacing[0], projInst.PixelSpacing[0] } : new double[] { inst.PixelSpacing[1], inst.PixelSpacing[0] });
            }
        }
    }
}
