using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;

namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        /// <summary>
        /// Each call builds a new NovelGFCreator and hands it back through the INovelGeneralCreator
        /// interface, so callers receive no shared instance.
        /// </summary>
        public NovelGeneralCreatorNS.INovelGeneralCreator CreateGFCreator()
        {
            return new QcAttenCorrectionTesting.NovelGFCreator();
        }

        
    }


}

namespace QcAttenCorrectionTesting
{
    class MyCircle
    {
        System.Windows.Point[] m_pts = null;
        /// <summary>
        /// Keeps two opposite corners of a box centred on the origin, for example radii 2 and 1
        /// give (-2, 1) and (2, -1).
        /// </summary>
        public MyCircle(double dRadiusX, double dRadiusY)
        {
            m_pts = new Point[] { new Point(-dRadiusX, dRadiusY), new Point(dRadiusX, -dRadiusY) };
        }


        /// <summary>
        /// Shifts copies of both corners and leaves m_pts unchanged; with radii 2 and 1,
        /// translate(5, 5) returns (3, 6) and (7, 4).
        /// </summary>
        public Point[] translate(double dX, double dY)
        {
            List<Point> pts = new List<Point>();
            foreach (Point pt in m_pts)
            {
                pts.Add(new Point(pt.X + dX, pt.Y + dY));
            }
            return pts.ToArray();
        }

    }

    public class ACViewMode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        /// <summary>
        /// Uses the property name from a member-access lambda, so () =&gt; NumberOfROI raises
        /// "NumberOfROI"; a lambda of any other shape raises nothing.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            if (PropertyChanged != null)
            {
                var memberExp = propertyName.Body as MemberExpression;
                if (memberExp != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(memberExp.Member.Name));
            }
        }

        /// <summary>
        /// Returns false with no event when the default comparer finds the values equal; otherwise
        /// it stores the value before raising, so handlers read the new value.
        /// </summary>
        protected virtual bool Set<T>(ref T item, T value, [CallerMemberName] string propertyName = null)
        {

            if (EqualityComparer<T>.Default.Equals(item, value))
                return false;
            item = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private int _NumberOfROI;
        public int NumberOfROI
        {
            get { return _NumberOfROI; }
            // Unlike Set, this raises the event even when the value has not changed.
            set
            {

                _NumberOfROI = value;
                OnPropertyChanged("NumberOfROI");
            }
        }

        private int dDiameter;
        public int DDiameter
        {
            get { return dDiameter; }
            set
            {
                dDiameter = value;
                OnPropertyChanged("DDiameter");
            }
        }
    }

    

}
