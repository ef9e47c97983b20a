/*
 * Hosts the attenuation-correction test as a pipeline activity with two processing steps. Step 0
 * gathers the projection, reconstructed SPECT and CT inputs and refreshes the image panel. Step 1
 * runs ACTProcessUnit.calculate and shows either the result or an error message. The constructor
 * loads the native library before creating the process unit, and Uninit releases them in reverse
 * order, while panel commands either restart the calculation or go back to the display widget.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Utils2020;

using NovelImageObjectNS;
using NovelImageInterface;
using NovelGeneralActivity;
using NovelPathHelper;



namespace QcAttenCorrectionTesting
{
    public class ACTestingActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        /// <summary>
        /// These keep their last values when a later step 0 finds no matching input.
        /// </summary>
        private NovelInstance m_instReconed = null;
        private NovelInstance m_instProj = null;
        private NovelSeries m_ctSeries = null;
        public NovelInstance ReconedInst { get => m_instReconed; }
        public NovelInstance ProjectionInst { get => m_instProj;}
        public NovelSeries CTSeries { get => m_ctSeries; }

        public override string ActivityName => "ACTestingActivity";

        ACTProcessUnit m_processunit;
        public ACTProcessUnit ProcessUnit { get => m_processunit; }

        #region Override NovelGeneralActivity

        public ACTestingActivity() : base()
        {
            // If the library fails to load, the activity is not constructed.
            if (!AlgorithCSWrapper.AlgorithWrapper.InitDll(@"QualityControlIndex"))
                throw new Exception("QC AlgorithWrapper init failed");
            // The algorithm's interface can be had only once its library is loaded.
            m_processunit = new ACTProcessUnit();

            // The order of these steps defines _currentProcessingStepIndex: 0 is the image update
            // and 1 is the calculation.
            _activityProcessingStep.Add(new ActivityProcessingStep(ACTestingDefine.UpdateImage));
            _activityProcessingStep.Add(new ActivityProcessingStep(ACTestingDefine.Calc));
        }

        public override int Init()
        {
            int ret = base.Init();
            if (ret == 0)
            {
                // The widget is created only when base initialisation returns 0, and it gets a
                // back-reference to this activity.
                _ActivityDisplayWidget = new ACTesting();
                (_ActivityDisplayWidget as ACTesting).Activity = this;
            }
            return ret;
        }

        public override void Uninit()
        {
            // The interface is released before the library that provides it.
            m_processunit.UnLoad();
            AlgorithCSWrapper.AlgorithWrapper.UnloadDll();
        }

        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                case 0:
                    {
                        if (Inputers.Count > 0)//Raw Data in
                        {
                            m_instProj = ((INovelActivityDataPipesInterface)Inputers[0])?.DataSource?.DataBody as NovelInstance;
                        }
                        if (Inputers.Count > 1)  //  Reconed data in,
                        {
                            // Only the first reconstructed instance in the list is used.
                            List<NovelInstance> insts = ((INovelActivityDataPipesInterface)Inputers[1])?.DataSource?.DataBody as List<NovelInstance>;                            
                            if (insts?.Count > 0)
                            {
                                m_instReconed = insts[0];                               
                            }
                        }
                        if(Inputers.Count > 2) //   CT series in
                        {
                            NovelSeries ctSeries = ((INovelActivityDataPipesInterface)Inputers[2])?.DataSource?.DataBody as NovelSeries;
                            // A CT series is taken only if it has more than one instance; a null
                            // series or a single image keeps the previous value.
                            if( 1 < ctSeries?.GetInstanceCount())
                            {
                                m_ctSeries = ctSeries;
                            }; 
                        }

                        //display update.
                        if(m_instReconed != null && m_instProj != null && m_ctSeries != null)
                        {
                            this.ActivityDisplayWidget.UpdatePanel(ACTestingDefine.UpdateImage);
                        }
                        break;
                    }
                case 1:
                    {
                        // All three inputs are required, otherwise the step does nothing.
                        // calculate also needs the process unit's ROIFile to be set, or it returns
                        // -2.
                        if (m_instReconed != null && m_instProj != null && m_ctSeries != null)
                        {
                            int actCode = m_processunit.calculate(IsMPHIn()); //call out Algorithmn export
                            if (actCode == 0)
                            {
                                this.ActivityDisplayWidget.UpdatePanel(ACTestingDefine.Calc);   //call back update display
                            }
                            else
                            {
                                // Shows the Chinese and English texts that CoreDefine gives for
                                // the code.
                                MessageBox.Show(CoreDefine.ErrorCodeMapper[actCode].Item1 + "\n" + CoreDefine.ErrorCodeMapper[actCode].Item2); 
                            }
                        }
                    }
                    break;
            }
            
            return base.DataProcessingStep();
        }

        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // ReCalc reruns only the calculation step; every other command goes to the widget.
            if (strCommandID == ACTestingDefine.ReCalc)
            {
                RestartStep(1);
            }

            if (strCommandID != ACTestingDefine.ReCalc)
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            return base.OnCustomPanelCommand(strCommandID, value);
        }

        public bool IsMPHIn()
        {
            if (m_instReconed == null)
                return false;
            else
                return MPHDicomDefine.IsMPH(m_instReconed);
        }

        public override void OnDataFlowTurnOn(NovelProtocolInterface.INovelActivityDataInputer inputer)
        {
            if (inputer == null)
                return;
            // Only this interface resets the step index to 0; every non-null inputer restarts the
            // activity.
            if ("UID11" == ((INovelActivityDataPipesInterface)inputer).InterfaceUID)
            {
                _currentProcessingStepIndex = 0;
            }

            Restart();

            base.OnDataFlowTurnOn(inputer);
        }
        #endregion
    }
}
