/*
 * Exposes the activity class of this assembly to a host creator by name.
 */
using NovelGeneralCreatorNS;

namespace QcAttenCorrectionTesting
{
    /// <summary>
    /// A Creator to contain all possible instances created in this assembly.
    /// </summary>
    public class NovelGFCreator : INovelGeneralCreator
    {
        string[] supportedClsNames = {
                "ACTestingActivity"
        };

        public string[] GFClassList
        {
            get { return supportedClsNames; }
            // Assignments are ignored, so the list stays fixed.
            set { }
        }

        public object CreateObject(string strClsName)
        {
            object o = null;
            // Any name other than ACTestingActivity yields null.
            switch (strClsName)
            {
                case ("ACTestingActivity"):
                    {
                        o = new ACTestingActivity();
                    }
                    break;
                default:
                    break;
            }
            return o;
        }
    }
}
