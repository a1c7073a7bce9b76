/*
 * Calculator sums shape areas, sorts integers into three bands and keeps a running total, raising
 * _count once per TotalArea or Guarded call.
 */
using System;
using Samples.Shapes;

namespace Samples.Logic
{
    public class Calculator
    {
        private int _count;
        private int _total;

        public double TotalArea(IShape[] shapes)
        {
            double sum = 0;
            foreach (var shape in shapes)
            {
                sum += shape.Area();
            }
            // Raised even for an empty array, which returns 0; a null array throws before this
            // line is reached.
            _count++;
            return sum;
        }

        public int Classify(int value)
        {
            // Example: 11 gives 2, 10 gives 1, and 0 or any negative value gives 0.
            if (value > 0)
            {
                if (value > 10)
                {
                    return 2;
                }
                return 1;
            }
            return 0;
        }

        public int Guarded(int value)
        {
            try
            {
                _total += value;
            }
            finally
            {
                _count++;
            }
            return _total;
        }

        public Circle Make(double radius)
        {
            return new Circle(radius);
        }

        public double Width(telnelor.GeometryWpf.ComputationalRectangle rectangle)
        {
            return rectangle.GetWidth();
        }
    }
}
