// Stand-in for the imaging platform's display parts (NovelImageInterface, NovelGeneralFactoryNS's
// factory, NovelImageControllerNS, NovelAnnoModule, ShareLibraryWPF) and for the Xceed toolkit's
// DoubleUpDown, which can't be had here. The image window renders nothing; the controller keeps
// the shown image and its annotations.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

using NovelAnnoModule;
using NovelImageControllerNS;
using NovelImageInterface;
using NovelImageObjectNS;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace NovelImageInterface
{
    public enum eMOUSETOOLTYPE
    {
        NONE
    }

    public interface INovelGeneralDrawingController
    {
        eMOUSETOOLTYPE LButtonTool { get; set; }
        void SetDrawingObject(object obj);
    }

    public interface INovelGeneralDrawingWnd
    {
        void SetDrawingController(INovelGeneralDrawingController controller, bool bAttach);
        void InvalidateDrawingWnd();
        void MoveDrawingWnd(double x, double y, double width, double height);
    }
}

namespace NovelGeneralFactoryNS
{
    public class NovelGeneralFactory
    {
        static NovelGeneralFactory s_instance = new NovelGeneralFactory();

        public static NovelGeneralFactory Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// "NovelImageWindow" and "NovelImageController" give new ones; any other name null.
        /// </summary>
        public object CreateObject(string strClsName)
        {
            switch (strClsName)
            {
                case "NovelImageWindow": return new NovelImageWindow();
                case "NovelImageController": return new NovelImageController();
                default: return null;
            }
        }
    }
}

namespace NovelImageControllerNS
{
    public class NovelImageWindow : UserControl, INovelGeneralDrawingWnd
    {
        INovelGeneralDrawingController m_controller = null;

        public void SetDrawingController(INovelGeneralDrawingController controller, bool bAttach)
        {
            m_controller = controller;
        }

        public void InvalidateDrawingWnd()
        {
        }

        public void MoveDrawingWnd(double x, double y, double width, double height)
        {
        }
    }

    public class NovelImageController : INovelGeneralDrawingController
    {
        NovelInstance m_currentImage = null;

        public NovelImageController()
        {
            AnnoController = new NovelAnnoController(this);
        }

        public NovelAnnoController AnnoController { get; }

        public eMOUSETOOLTYPE LButtonTool { get; set; } = eMOUSETOOLTYPE.NONE;

        /// <summary>
        /// An instance, or a series shown by its first instance.
        /// </summary>
        public void SetDrawingObject(object obj)
        {
            NovelSeries series = obj as NovelSeries;
            m_currentImage = series?.GetInstanceCount() > 0 ? series.GetInstanceAt(0) : obj as NovelInstance;
        }

        public NovelInstance GetCurrentImage()
        {
            return m_currentImage;
        }
    }

    public class NovelAnnoController
    {
        NovelImageController m_owner;

        public NovelAnnoController(NovelImageController owner)
        {
            m_owner = owner;
        }

        public INovelAnnoControllerEvent AnnoControllerEvent { get; set; }

        /// <summary>
        /// Appends a new annotation with these control points to the end of the current image's
        /// annotations, then tells AnnoControllerEvent.
        /// </summary>
        public void AddAnnoObject(eAnnoType annoType, Point[] ctrlPoints)
        {
            NovelAnnoObject anno = new NovelAnnoObject { AnnoType = annoType, AnnoCtrlPoints = ctrlPoints.ToList() };
            m_owner.GetCurrentImage()?.AnnoContainer.AnnoObjects.Add(anno);
            AnnoControllerEvent?.OnAnnoCompleted(anno);
        }
    }
}

namespace NovelAnnoModule
{
    public enum eAnnoType
    {
        RECTANGLE
    }

    public class NovelTextAnnoObject
    {
        Point m_position;
        string m_textValue = "";

        public NovelTextAnnoObject(Point pt)
        {
            m_position = pt;
        }

        public Color FontColor { get; set; }

        public void SetTextValue(string strText)
        {
            m_textValue = strText;
        }
    }

    public class NovelAnnoObject
    {
        public eAnnoType AnnoType { get; set; }
        public Color AnnoColor { get; set; }
        public List<Point> AnnoCtrlPoints { get; set; }
        public NovelTextAnnoObject TextAnno { get; set; }
        public bool IsLockedAnnoSize { get; set; }
    }

    public class NovelAnnoContainer
    {
        public List<NovelAnnoObject> AnnoObjects { get; } = new List<NovelAnnoObject>();
    }

    public interface INovelAnnoControllerEvent
    {
        void OnAnnoCompleted(NovelAnnoObject anno);
        void OnAnnoUpdated(NovelAnnoObject anno);
        void OnFinishTextEdit(ref string strEditText);
        void OnFreshEdit();
        void OnLBntDbClk(NovelAnnoObject annoObject, Point pt);
        void OnNewEdit(Point ptVP);
    }
}

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        /// <summary>
        /// The host's shared text style: one font size for the element's text.
        /// </summary>
        public static void TextTextBlock(FrameworkElement element)
        {
            TextElement.SetFontSize(element, 13.0);
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A plain number box: Value is the text read as a number, kept within Minimum..Maximum.
    /// </summary>
    public class DoubleUpDown : TextBox
    {
        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;
        /// <summary>
        /// Nothing here reads Increment, because this stub is a plain text box with no spinner.
        /// Xceed's DoubleUpDown, unlike this stub, has up and down buttons that step Value by
        /// Increment.
        /// </summary>
        public double Increment { get; set; } = 1.0;
        public string FormatString { get; set; } = "";

        public double? Value
        {
            get { return double.TryParse(Text, out double v) ? System.Math.Min(System.Math.Max(v, Minimum), Maximum) : (double?)null; }
            set { Text = value?.ToString(FormatString); }
        }
    }
}
