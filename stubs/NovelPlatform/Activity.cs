// Stand-in for the imaging platform's plug-in and activity framework (NovelGeneralCreatorNS,
// NovelProtocolInterface, NovelGeneralActivity), which can't be had here. It holds what the
// plug-in calls: the creator interface, the input pipes and the step-by-step activity base.
using System.Collections.Generic;

using NovelProtocolInterface;

namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClsName);
    }
}

namespace NovelProtocolInterface
{
    /// <summary>
    /// What the host connects to an activity's input.
    /// </summary>
    public interface INovelActivityDataInputer
    {
    }

    public interface INovelActivity
    {
    }

    public interface INovelActivityDisplayWidget
    {
        void Show(bool bShow);
        INovelActivity Activity { get; set; }
        string Title { get; set; }
        void UpdatePanel(string updateContent);
    }
}

namespace NovelGeneralActivity
{
    public class NovelActivityDataSource
    {
        public object DataBody { get; set; }
    }

    public interface INovelActivityDataPipesInterface : INovelActivityDataInputer
    {
        string InterfaceUID { get; }
        NovelActivityDataSource DataSource { get; }
    }

    /// <summary>
    /// The plain pipe that the host fills and connects to an activity's input.
    /// </summary>
    public class NovelActivityDataPipe : INovelActivityDataPipesInterface
    {
        public string InterfaceUID { get; set; }
        public NovelActivityDataSource DataSource { get; set; } = new NovelActivityDataSource();
    }

    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        public abstract string ActivityName { get; }

        /// <summary>
        /// The connected inputs, in the order the host connects them.
        /// </summary>
        public List<INovelActivityDataInputer> Inputers { get; } = new List<INovelActivityDataInputer>();

        public INovelActivityDisplayWidget ActivityDisplayWidget => _ActivityDisplayWidget;

        /// <summary>
        /// 0 means ready.
        /// </summary>
        public virtual int Init()
        {
            return 0;
        }

        public virtual void Uninit()
        {
        }

        /// <summary>
        /// Runs the current step; the base moves on to the next one. Non-zero stops the flow.
        /// </summary>
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        /// <summary>
        /// Runs the steps from the current one through the last.
        /// </summary>
        public void Restart()
        {
            while (_currentProcessingStepIndex < _activityProcessingStep.Count && DataProcessingStep() == 0)
            {
            }
        }

        public void RestartStep(int nStep)
        {
            _currentProcessingStepIndex = nStep;
            Restart();
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }

        public virtual void OnDataFlowTurnOn(INovelActivityDataInputer inputer)
        {
        }
    }
}
